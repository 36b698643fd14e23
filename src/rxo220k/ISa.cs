namespace rxo220k {
/**
 * The meta data available for a cell in the worksheet.
 */
    class ISa{
        public int g;

        public int e;

        public string d;

        public string R;

        public string K;
    }
}
