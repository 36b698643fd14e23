namespace rxo220k {
/**
 * The information on a sheet in an Excel file
 */
    class ISH{
        /// <summary>
        /// Sheet index, name and hidden flag.
        /// </summary>
        public int k;

        public string Q;

        public bool j;
    }
}
