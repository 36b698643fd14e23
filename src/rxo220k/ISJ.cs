/*
 * Exposes the first row of a content range as a read-only header row. It takes the inner range's
 * bounds but sets the last row to the start row, and every cursor move is mirrored onto the inner
 * range, so reads hit the same cell. Without a header row UP and FE return null, while FT still
 * delegates. Value and type writes and all row or column inserts and deletes throw. d and i turn a
 * column index into an internal column name and back.
 */
using System;

namespace rxo220k {
/**
 * The header row of a range; values are only returned if a header row is used.
 */
    class ISJ:ISf{
        private ISf inner;
        private bool hasHeader;
        private bool vertical;

        public ISJ(ISf range,bool hasHeader,bool vertical){
            inner=range;
            this.hasHeader=hasHeader;
            this.vertical=vertical;
            X=inner.X.K();
            // X.T is set to X.v, the row the cursor starts on, so the header range spans a single
            // row.
            X.T=X.v;
        }

        /// <summary>
        /// The base advances this cursor first, and the inner range is then moved to match. Um()
        /// returns the row and Fz() the column, so each value goes to the setter of the same axis.
        /// </summary>
        public override bool FD(){
            bool more=base.FD();
            inner.Fz(this.Um());
            inner.Um(Fz());
            return more;
        }

        public override string UP(string type){
            string value=null;
            if(hasHeader){
                value=inner.UP(type);
            }
            return value;
        }

        public override string FE(){
            string value=null;
            if(hasHeader){
                value=inner.FE();
            }
            return value;
        }

        public override void Fz(int row){
            base.Fz(row);
            inner.Fz(row);
        }

        public override void Um(int column){
            base.Um(column);
            inner.Um(column);
        }

        public override string FT(){
            return inner.FT();
        }

        public override void UQ(string value){
            throw Iym.l("ExcelException", "The \"{0}\" method is not supported.", new object[]{"HeaderRange.setCellValue"});
        }

        public override void UO(string value){
            throw Iym.l("ExcelException", "The \"{0}\" method is not supported.", new object[]{"HeaderRange.setCellType"});
        }

        public override void UX(string value){
            inner.UX(value);
        }

        public override void Im(int index,int count){
            throw Iym.l("ExcelException", "The \"{0}\" method is not supported.", new object[]{"HeaderRange.insertRows"});
        }

        public override void IP(int index,int count){
            throw Iym.l("ExcelException", "The \"{0}\" method is not supported.", new object[]{"HeaderRange.insertColumns"});
        }

        public override void IQ(int index,int count){
            throw Iym.l("ExcelException", "The \"{0}\" method is not supported.", new object[]{"HeaderRange.deleteRows"});
        }

        public override void IO(int index,int count){
            throw Iym.l("ExcelException", "The \"{0}\" method is not supported.", new object[]{"HeaderRange.deleteColumns"});
        }

        public override bool Fb(){
            return false;
        }

        /// <summary>
        /// The vertical layout uses Iyo.H. Otherwise the name is R plus the one-based index, so
        /// index 0 gives R1.
        /// </summary>
        public string d(int index){
            if(this.vertical)
                return Iyo.H(index);
            return "R"+(index+1);
        }

        /// <summary>
        /// Works back from a name made by d. In the vertical layout every character must pass
        /// WnC.mL before Iyo.t converts the text. Otherwise the text must start with R, and WnC.EC
        /// must not yield -1 for the remainder from JIt.K; one is then subtracted to undo d's +1.
        /// Names that fail any check throw.
        /// </summary>
        public int i(string name){
            if(WnC.mU(name)){
                throw Iym.l("ExcelException", "Sheet is invalid: {0}", new object[]{name});
            }
            string text=WnC.md(name);
            int index;
            if(this.vertical){
                index=0;
                while(index<text.Length){
                    if(!WnC.mL(text[index])){
                        throw Iym.l("ExcelException", "Sheet is invalid: {0}", new object[]{name});
                    }
                    index++;
                }
                return Iyo.t(text);
            }
            if(!text.StartsWith("R")){
                throw Iym.l("ExcelException", "Sheet is invalid: {0}", new object[]{name});
            }
            text=JIt.K(text,1);
            index=WnC.EC(text,-1);
            if(index==-1){
                throw Iym.l("ExcelException", "Sheet is invalid: {0}", new object[]{name});
            }
            return index-1;
        }
    }
}
