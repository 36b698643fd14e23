/*
 * Holds one workbook for a set of options and caches its sheet wrappers by key. EnsureBook creates
 * the book lazily on first use, choosing IyE or IyH by the alternateReader flag. y opens the book
 * once, and repeat calls do nothing. u first calls UG(true) if saveOnClose was set, then clears
 * the cached sheets, so they are rebuilt after a reopen.
 */
namespace rxo220k {
    class ISP{
        private ISC book;
        private IyP options;
        private JIR<string,ISm> sheets=new JIR<string,ISm>();
        private bool opened;

        private bool saveOnClose;

        private bool alternateReader;

        public ISP(IyP options,bool alternateReader){
            this.options=options;
            this.saveOnClose=false;
            this.alternateReader=alternateReader;
        }

        public void y(){
            EnsureBook();
            if(opened){
                return;
            }
            opened=true;
            book.Fh();
        }

        public void u(){
            EnsureBook();
            if(!opened){
                return;
            }
            if(this.saveOnClose){
                this.UG(true);
            }
            opened=false;
            sheets.Clear();
            book.FL();
        }

        /// <summary>
        /// Does nothing while no book has been created.
        /// </summary>
        public void UG(bool value){
            if(book!=null){
                book.Fs(value);
            }
        }

        public IyP e(){
            return this.options;
        }

        public bool N(){
            return this.alternateReader;
        }

        public bool H(){
            return opened;
        }

        public void UC(bool value){
            this.saveOnClose=value;
        }

        /// <summary>
        /// When sheet infos exist, WnC.Ep must hold between the name and some info's Q, or the call
        /// throws. The wrapper is then reused from the cache under its WnC.mt key, or created with
        /// isNew false and stored there.
        /// </summary>
        public ISm UI(string name){
            EnsureBook();
            ISm sheet;
            string key=WnC.mt(name);
            ISH[] infos=this.f();
            if(infos!=null){
                int found=-1;
                for(int i=0;i<infos.Length;i++){
                    if(WnC.Ep(name,infos[i].Q)){
                        found=i;
                    }
                }
                if(found==-1){
                    throw Iym.l("ExcelException", "Sheet is invalid: {0}", new object[]{name});
                }
            }
            if(sheets.ContainsKey((object)key)){
                sheet=sheets.q(key);
            }else{
                sheet=new ISm(key,book,options,false);
                sheets.hn(key,sheet);
            }
            return sheet;
        }

        /// <summary>
        /// Creates the sheet in the book through FA and stores a wrapper with isNew true, replacing
        /// any cached wrapper under the same key.
        /// </summary>
        public ISm Uj(string name){
            EnsureBook();
            string key=WnC.mt(name);
            book.FA(name);
            ISm sheet=new ISm(key,book,options,true);
            sheets.hn(key,sheet);
            return sheet;
        }

        public void UW(string name){
            EnsureBook();
            book.FR(name);
        }

        public string Uh(string name){
            EnsureBook();
            return book.Fk(name);
        }

        public ISH[] f(){
            EnsureBook();
            return book.Fs();
        }

        public JIR<string,string> M(){
            EnsureBook();
            return book.FA();
        }

        public void g(){
            if(book!=null){
                book.Fv();
            }
        }

        /// <summary>
        /// Only the first call builds a book. Later calls keep it, even after u has closed it.
        /// </summary>
        private void EnsureBook(){
            if(book==null){
                if(this.alternateReader){
                    book=new IyE(new IQJ((IQa)null,new object()),options);
                }else{
                    book=new IyH(new IQW((IQI)null,new object()),options);
                }
            }
        }
    }
}
