/*
 * Serves as the base for range cursors: X holds the bounds, and row and column hold the cursor,
 * both starting at -1. Um() returns the row and Fz() the column, while Fz(int) sets the row and
 * Um(int) the column. Overrides use these to keep the book or an inner range in step.
 */
namespace rxo220k {
/**
 * An instance of an existing "table" in the Excel worksheet.
 */
    abstract class ISf:ISD{
        public IyX X=new IyX();

        private int row=-1;

        private int column=-1;

        public abstract string UP(string p0);

        public abstract string FE();

        public abstract string FT();

        public abstract void Im(int p0,int p1);

        public abstract void IP(int p0,int p1);

        public abstract void IQ(int p0,int p1);

        public abstract void IO(int p0,int p1);

        public abstract bool Fb();

        /// <summary>
        /// The first call starts at X.v and X.H. Later calls move right and wrap to X.H on the next
        /// row once past X.D. Example: with H 0 and D 2, row 5 column 2 advances to row 6 column 0.
        /// </summary>
        public virtual bool FD(){
            if(row==-1&column==-1){
                row=X.v;
                column=X.H;
                return X.d(row,column);
            }
            if(column>=X.D){
                column=X.H;
                row++;
            }else{
                column++;
            }
            return X.d(row,column);
        }

        public virtual int Um(){
            return this.row;
        }

        public virtual int Fz(){
            return this.column;
        }

        public virtual void Fz(int value){
            this.row=value;
        }

        public virtual void Um(int value){
            this.column=value;
        }

        public virtual void UQ(string value){
            ExtendBounds();
        }

        public virtual void UO(string value){
            ExtendBounds();
        }

        public virtual void UX(string value){
            ExtendBounds();
        }

        public virtual void UY(string value){
            ExtendBounds();
        }

        /// <summary>
        /// A write past the bounds grows them. Writing at row 12 of a range whose X.T is 10 makes
        /// X.T 12.
        /// </summary>
        private void ExtendBounds(){
            if(X.T<row){
                X.T=row;
            }
            if(X.D<column){
                X.D=column;
            }
        }
    }
}
