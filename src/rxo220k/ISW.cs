/*
 * Wraps a range to expose only the rows after its first row, the content area below a header.
 * Cursor moves, writes, inserts and deletes are forwarded to the inner range. Fb reports whether
 * that area started with no rows, and it stays set until the first UQ, UO or UX write clears it.
 */
namespace rxo220k {
/**
 * Wraps an ExcelRange for the content area having one less row.
 */
    class ISW:ISf{
        ISf inner;
        bool noDataRows;

        public ISW(ISf range){
            inner=range;
            X=inner.X.K();
            // Skipping the first row can leave X.T before X.v. The range is then stretched to one
            // row and flagged empty. Example: inner v 0 and T 0 become v 1 and T 1 with noDataRows
            // set, so an append writes row 1.
            X.v++;
            if(X.T<X.v){
                noDataRows=true;
                X.T=X.v;
            }else{
                noDataRows=false;
            }
            Um(X.H);
            Fz(X.v);
        }

        public override bool FD(){
            bool more=base.FD();
            inner.Um(Fz());
            inner.Fz(this.Um());
            return more;
        }

        public override void Fz(int row){
            base.Fz(row);
            inner.Fz(row);
        }

        public override void Um(int column){
            base.Um(column);
            inner.Um(column);
        }

        public override string UP(string type){
            return inner.UP(type);
        }

        public override string FE(){
            return inner.FE();
        }

        public override string FT(){
            return inner.FT();
        }

        public override void UQ(string value){
            base.UQ(value);
            inner.UQ(value);
            this.noDataRows=false;
        }

        public override void UO(string value){
            base.UO(value);
            inner.UO(value);
            this.noDataRows=false;
        }

        public override void UX(string value){
            base.UX(value);
            inner.UX(value);
            this.noDataRows=false;
        }

        public override void Im(int index,int count){
            inner.Im(index,count);
        }

        public override void IP(int index,int count){
            inner.IP(index,count);
        }

        public override void IQ(int index,int count){
            inner.IQ(index,count);
        }

        public override void IO(int index,int count){
            inner.IO(index,count);
        }

        public override bool Fb(){
            return this.noDataRows;
        }
    }
}
