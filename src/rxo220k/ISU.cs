/*
 * Plays the same role as ISK with rows and columns swapped. The constructor transposes the bounds,
 * and the range's row is sent to book.FU and its column to book.FF. Range row inserts and deletes
 * call the book's column operations, and the reverse. ISm uses it whenever the orientation is not
 * vertical.
 */
using System;

namespace rxo220k {
/**
 * Range over the sheet data with rows and columns swapped.
 */
    class ISU:ISf{
        private ISC book;

        public ISU(ISC book,IyX bounds){
            this.book=book;
            // Example: bounds with v 0, T 9, H 0 and D 2 give X with v 0, T 2, H 0 and D 9.
            X.H=bounds.v;
            X.D=bounds.T;
            X.v=bounds.H;
            X.T=bounds.D;
            Um(X.H);
            Fz(X.v);
        }

        public override bool FD(){
            bool more=base.FD();
            book.FU(this.Um());
            book.FF(Fz());
            return more;
        }

        public override string UP(string type){
            return book.Fn(type);
        }

        public override string FE(){
            return book.FF();
        }

        public override string FT(){
            return book.FU();
        }

        public override void Um(int column){
            base.Um(column);
            book.FF(column);
        }

        public override void Fz(int row){
            base.Fz(row);
            book.FU(row);
        }

        public override void UQ(string value){
            base.UQ(value);
            book.Fv(value);
        }

        public override void UO(string value){
            base.UO(value);
            book.FD(value);
        }

        public override void UX(string value){
            base.UX(value);
            book.FE(value);
        }

        /// <summary>
        /// A range row is a book column here, so inserting range rows calls CT, which ISK uses for
        /// columns.
        /// </summary>
        public override void Im(int index,int count){
            book.CT(index,count);
        }

        public override void IP(int index,int count){
            book.CE(index,count);
        }

        public override void IQ(int index,int count){
            book.Cz(index,count);
        }

        public override void IO(int index,int count){
            book.Cb(index,count);
        }

        public override bool Fb(){
            return false;
        }
    }
}
