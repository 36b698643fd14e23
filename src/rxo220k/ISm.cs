/*
 * Wraps one worksheet for a proxy. It builds the sheet's cell range lazily, rebuilds it after J
 * sets a new range text, and reads header metadata once per load. Load takes the header flag and
 * orientation from per-sheet overrides when present, computes the bounds and wraps them in ISK or
 * ISU. It builds the header range from that unwrapped range and, with a header, wraps the data in
 * ISW so it starts below the header row. q reads one ISa per header cell and, when options.F is
 * positive, detects types from sample rows.
 */
using System;

namespace rxo220k {
/**
 * Encapulates an ExcelSheet and associated information
 * needed to support caching, deferred writing, etc
 */
    class ISm{
        private ISC book;
        private IyP options;

        private string sheetName;

        private ISf range;

        private ISJ headerRange;

        private JlH<ISa> headers=null;

        private string rangeText="";

        private bool loaded=false;

        private bool isNew=false;

        public ISm(string name,ISC book,IyP options,bool isNew){
            this.book=book;
            this.options=options;
            sheetName=name;
            this.isNew=isNew;
        }

        public string d(){
            return sheetName;
        }

        public void J(string range){
            rangeText=range;
            loaded=false;
            headers=null;
        }

        public string g(){
            return rangeText;
        }

        public ISf K(){
            EnsureLoaded();
            return this.range;
        }

        /// <summary>
        /// Calls book.Fb with the sheet name and resets the data cursor to the first cell before a
        /// caller walks the range.
        /// </summary>
        public void o(){
            EnsureLoaded();
            book.Fb(sheetName);
            this.range.Fz(this.range.X.v);
            this.range.Um(this.range.X.H);
        }

        public JlH<ISa> q(){
            EnsureLoaded();
            if(headers==null){
                headers=new JlH<ISa>();
                headerRange.Um(headerRange.X.H);
                headerRange.Fz(headerRange.X.v);
                do{
                    // With options.F at 0 every column type is string. Otherwise each header
                    // cell's FT type is read first and then replaced by the detected type.
                    headers.Add((object)ReadHeader(headerRange,options.F==0));
                }while(headerRange.FD());
                if(options.F>0){
                    string[] types=DetectTypes(headers,options.F,!options.k);
                    int i=0;
                    while(i<types.Length){
                        headers.p(i).R=types[i];
                        i++;
                    }
                }
            }
            return headers;
        }

        public int N(string column){
            return headerRange.i(column);
        }

        private ISa ReadHeader(ISJ header,bool allStrings){
            ISa info=new ISa();
            info.g=header.Um();
            info.e=header.Fz();
            info.R=allStrings?"string" : header.FT();
            info.d=header.UP(info.R);
            if(info.d!=null){
                info.d=info.d.Trim();
            }
            // The internal name comes from the header range's d for the cell's column index.
            // Without the vertical layout, index 2 gives R3.
            info.K=header.d(header.Fz());
            return info;
        }

        /// <summary>
        /// Samples up to rowCount non-blank rows. A column whose cells disagree on type becomes
        /// "string", and a column with no values also defaults to "string". When the sheet has a
        /// header row, the types start empty rather than from the header cells.
        /// </summary>
        private string[] DetectTypes(JlH<ISa> columns,int rowCount,bool useHeaderTypes){
            string[] types=new string[columns.H()];
            if(useHeaderTypes){
                int i=0;
                while(i<types.Length){
                    types[i]=columns.p(i).R;
                    i++;
                }
            }
            this.range.Um(this.range.X.H);
            this.range.Fz(this.range.X.v);
            // rowsRead rises each time a cell whose UP("string") is not null lies on a different
            // row than the previous such cell. The start row is not counted, and sampling stops
            // once rowsRead reaches rowCount.
            int lastRow=this.range.Um();
            int rowsRead=0;
            do{
                if(this.range.UP("string")!=null){
                    string type=this.range.FT();
                    if(lastRow!=this.range.Um()){
                        rowsRead++;
                    }
                    lastRow=this.range.Um();
                    int column=this.range.Fz()-this.range.X.H;
                    // The first type seen sets the column's type. A later type for which WnC.Ep
                    // does not hold against it turns the column into string.
                    if(WnC.mU(types[column])){
                        types[column]=type;
                    }else{
                        if(!WnC.Ep(types[column],type)){
                            types[column]="string";
                        }
                    }
                }
            }while(this.range.FD()&&rowsRead<rowCount);
            int j=0;
            while(j<types.Length){
                if(types[j]==null){
                    types[j]="string";
                }
                j++;
            }
            return types;
        }

        private void EnsureLoaded(){
            if(loaded){
                return;
            }
            Load();
            loaded=true;
        }

        private void Load(){
            if(!this.isNew){
                book.Fb(sheetName);
            }
            bool hasHeader=options.k;
            if(options.dts.ContainsKey((object)sheetName)){
                hasHeader=options.dts.q(sheetName);
            }
            string orientation=options.S;
            if(options.e.ContainsKey((object)sheetName)){
                orientation=options.e.q(sheetName);
            }
            bool vertical=WnC.Ep(orientation,"vertical");
            IyX bounds;
            ISf cells;
            // With a range in options.u, a first or last row of -1 is filled in from the range
            // parsed from book.FR().
            if(WnC.mU(options.u)){
                bounds=IyX.p(book.FR());
            }else{
                IyX configured=IyX.p(options.u);
                IyX used=IyX.p(book.FR());
                if(configured.v==-1){
                    configured.v=used.v;
                }
                if(configured.T==-1){
                    configured.T=used.T;
                }
                bounds=configured;
            }
            // A range text set through J is passed with those bounds to Iyo.S.
            if(!WnC.mU(rangeText)){
                bounds=Iyo.S(IyX.p(rangeText),bounds);
            }
            if(vertical){
                cells=new ISK(book,bounds);
            }else{
                cells=new ISU(book,bounds);
            }
            // The header range is built before the ISW wrap, so it starts on the first row that
            // the data range skips.
            headerRange=new ISJ(cells,hasHeader,vertical);
            if(hasHeader){
                cells=new ISW(cells);
            }
            this.range=cells;
        }
    }
}
