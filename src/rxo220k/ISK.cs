/*
 * Drives the book straight from a range cursor: the range's row goes to book.FF and its column to
 * book.FU, so reads, writes, inserts and deletes address the book on the same axes the range uses.
 * ISm builds it for the vertical orientation.
 */
using System;

namespace rxo220k {
/**
 * Range over the sheet data used for the vertical layout.
 */
    class ISK:ISf{
        private ISC book;

        public ISK(ISC book,IyX bounds){
            this.book=book;
            X=bounds;
            // Positioning through the overrides also moves the book to the first cell, which is
            // current before the first FD call. Loops therefore read a cell first and advance
            // afterwards.
            Um(X.H);
            Fz(X.v);
        }

        public override bool FD(){
            bool more=base.FD();
            book.FU(Fz());
            book.FF(this.Um());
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
            book.FU(column);
        }

        public override void Fz(int row){
            base.Fz(row);
            book.FF(row);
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

        public override void UY(string value){
            base.UY(value);
            book.FT(value);
        }

        /// <summary>
        /// Row inserts and deletes go to CE and Cb, column inserts and deletes to CT and Cz; ISU
        /// swaps these pairs.
        /// </summary>
        public override void Im(int index,int count){
            book.CE(index,count);
        }

        public override void IP(int index,int count){
            book.CT(index,count);
        }

        public override void IQ(int index,int count){
            book.Cb(index,count);
        }

        public override void IO(int index,int count){
            book.Cz(index,count);
        }

        public override bool Fb(){
            return false;
        }
    }
}
