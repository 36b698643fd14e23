/*
 * Qaa passes nearly every public call to its own Qxo instance. It also answers named property
 * requests in hK: when request.G() is true it reads, otherwise it writes, and unknown names go to
 * the base QaV. NR and E notifications reach the constructor's owner only when that owner
 * implements the matching interface. QaH opens one worksheet from a file. It creates a QxT and
 * loads the workbook, relationship, shared string, style and worksheet parts in that order, then
 * serves reads from them until n closes everything.
 */
#pragma warning disable


namespace rxo150M{
	internal sealed class Qaa: QaV, QaY, QaG{
		 internal static char[] R;

		 private Qxo workbook = new Qxo();

		 /// <summary>
		 /// Stays null until W receives a non-empty source; once created it is reused by later W
		 /// calls and never replaced.
		 /// </summary>
		 private Qxo auxiliaryWorkbook = null;

		 /// <summary>
		 /// Null when the owner is not a QaG, in which case NR and E do nothing.
		 /// </summary>
		 private QaG callback = null;

		 public Qaa(object owner, object context): base(context){
			if (owner is QaG){
				callback = (QaG)owner;
			}
			// The workbook receives this instance only after callback has been assigned.
			workbook.Bn(this);
		}

		 public  void W(string source){
			bool hasSource;
			// A null or empty source returns before anything is allocated, so the auxiliary
			// workbook exists only once real input has arrived.
			hasSource = source != null && !source.Equals("");
			if (! hasSource){
				return;
			}
			if (auxiliaryWorkbook == null){
				auxiliaryWorkbook = new Qxo();
				// bol is set to true only here, at creation. hK's IgnoreCalculationErrors reads
				// and writes the main workbook's bol, never this one.
				auxiliaryWorkbook.Q().bol = true;
			}
			auxiliaryWorkbook.he(source);
		}

		 public  void C(string value){
			workbook.M(value);
		}

		 public  void r(string value){
			workbook.BB(value);
		}

		 public  int k(){
			int result;
			result = workbook.aO();
			return result;
		}

		 public  void O(int value){
			workbook.hk(value);
		}

		 public  string J(){
			string result;
			result = workbook.IZ();
			return result;
		}

		 public  void b(string value){
			workbook.hV(value);
		}

		 public  int Q(){
			int result;
			result = workbook.C();
			return result;
		}

		 public  void V(int value){
			workbook.r(value);
		}

		 public  string V(){
			string result;
			result = workbook.k().J();
			return result;
		}

		 public  void D(string value){
			workbook.Bu(value);
		}

		 public  void Q(bool value){
			workbook.Bs(value);
		}

		 public  void H(){
			workbook.Bc(false);
		}

		 public  void A(int first, int second){
			workbook.G(first, second);
		}

		 public  void U(int first, int second){
			workbook.W(first, second);
		}

		 /// <summary>
		 /// Unlike W, this sends the source to the main workbook with no null or empty check.
		 /// </summary>
		 public  void FW(string source){
			workbook.he(source);
		}

		 public  void r(int first, int second){
			workbook.A(first, second);
		}

		 public  void x(int first, int second){
			workbook.e(first, second);
		}

		 public  void FF(string target){
			workbook.Q().W(false);
			workbook.hT(target);
		}

		 public  void e(int first, int second, int third, int fourth){
			workbook.n(first, second, third, fourth);
		}

		 public override void ht(){
			workbook.aj();
		}

		/// <summary>
		/// Each branch matches one property name through request.e. For a read it returns the value
		/// as text; for a write it applies the value from request.z (int), request.p (bool) or
		/// request.U (string). For example, a read of "ActiveSheet" with workbook.f() equal to 2
		/// returns "2".
		/// </summary>
		protected internal override string hK(QSi request){
			if (request.e("ActiveSheet")){
				if (request.G()){
					return workbook.f() + "";
				}
				workbook.f(request.z());
			} else if (request.e("MergedRangeCount")){
				if (request.G()){
					return workbook.aT() + "";
				}
			} else if (request.e("MergedRange")){
				if (request.G()){
					int index;
					index = request.e();
					return workbook.Bw(index);
				}
			} else if (request.e("IgnoreCalculationErrors")){
				if (request.G()){
					// Concatenating a bool with "" gives "True" or "False" with a capital letter,
					// unlike the lowercase "true"/"false" from the conditional branches further
					// down.
					return workbook.Q().bol + "";
				}
				workbook.Q().bol = request.p();
			} else if (request.e("UseR1C1Reference")){
				if (request.G()){
					return workbook.Q().G + "";
				}
				workbook.Q().G = request.p();
			} else if (request.e("Use1904Dates")){
				if (request.G()){
					return workbook.Q().B + "";
				}
				workbook.Q().B = request.p();
			} else if (request.e("RangeRowDelimiter")){
				if (request.G()){
					return workbook.Q().bor;
				}
				workbook.Q().bor = request.U();
			} else if (request.e("FrozenRows")){
				if (request.G()){
					// FrozenRows and FrozenColumns are read-only, so a write request with these
					// names just returns "".
					return workbook.k().C() + "";
				}
			} else if (request.e("FrozenColumns")){
				if (request.G()){
					return workbook.k().z() + "";
				}
			} else if (request.e("AutoRecalculate")){
				if (request.G()){
					return workbook.Q().boo + "";
				}
				workbook.Q().boo = request.p();
			} else if (request.e("RowCount")){
				if (request.G()){
					return workbook.k().A() + "";
				}
				// Reads come from workbook.k(), but writes go through workbook.hz and workbook.hG
				// on the workbook itself.
				workbook.hz(request.z());
			} else if (request.e("ColumnCount")){
				if (request.G()){
					return workbook.k().f() + "";
				}
				workbook.hG(request.z());
			} else if (request.e("NamedRange")){
				// NamedRange, RemoveNamedRange and AddNamedRange act only on write requests,
				// taking their argument from request.U(); a read with these names returns "".
				if (! request.G()){
					return workbook.Bh(request.U());
				}
			} else if (request.e("RemoveNamedRange")){
				if (! request.G()){
					workbook.BD(request.U());
				}
			} else if (request.e("AddNamedRange")){
				if (! request.G()){
					workbook.Be(request.U());
				}
			} else if (request.e("ListNamedRanges")){
				if (request.G()){
					return workbook.aV();
				}
			} else if (request.e("NumberFormatCategory")){
				if (request.G()){
					return workbook.ag();
				}
			} else if (request.e("FormulaParserLog")){
				if (! request.G()){
					workbook.z(request.U());
				}
			} else if (request.e("ReadNullAsEmpty")){
				// ReadNullAsEmpty returns workbook.M() in read mode, so the current value is
				// handed back.
				if (request.G()){
					return workbook.M()?"true":"false";
				} else {
					workbook.l(request.p());
				}
			} else if (request.e("EmptyRows")){
				if (request.G()){
					return workbook.IX()?"true":"false";
				}
			} else if (request.e("RefDimension")){
				if (request.G()){
					return workbook.Ia();
				}
			} else if (request.e("XMLCheckPendingException")){
				if (request.G()){
					return workbook.II()?"true":"false";
				}
				workbook.G(request.p());
			} else if (request.e("LoadAllSheet")){
				if (request.G()){
					return workbook.Y()?"true":"false";
				}
				workbook.k(request.p());
			} else if (request.e("InsertWithFormat")){
				if (request.G()){
					return workbook.IO()?"true":"false";
				}
				workbook.V(request.p());
			} else if (request.e("LoadSelectedSheet")){
				if (request.G()){
					// Here a read request performs an action instead of returning a value, and the
					// method then returns "". The same holds for AutoFitColumnWidth,
					// AutoFitRowHeight and DeleteComment.
					workbook.hn(workbook.e());
				}
			} else if (request.e("AutoFitColumnWidth")){
				if (request.G()){
					workbook.aI();
				}
			} else if (request.e("AutoFitRowHeight")){
				if (request.G()){
					workbook.aa();
				}
			} else if (request.e("CloseInputStreamAfterLoad")){
				if (request.G()){
					return workbook.V()?"true":"false";
				}
				workbook.e(request.p());
			} else if (request.e("CloseOutputStreamAfterSave")){
				if (request.G()){
					return workbook.T();
				}
				workbook.D(request.p());
			} else if (request.e("DPI")){
				if (request.G()){
					return workbook.n() + "";
				}
				workbook.hD(request.z());
			} else if (request.e("CommentContent")){
				if (request.G()){
					return workbook.aX();
				}
			} else if (request.e("ExistComment")){
				if (request.G()){
					return workbook.aC()?"true":"false";
				}
			} else if (request.e("DeleteComment")){
				if (request.G()){
					workbook.ah();
				}
			} else if (request.e("CopyStyleWithValue")){
				if (request.G()){
					return workbook.Ij()?"true":"false";
				}
				workbook.T(request.p());
			} else if (request.e("CellHasStyle") && request.G()){
				return workbook.IR()?"true":"false";
			} else if (request.e("RowHasStyle") && request.G()){
				return workbook.IY()?"true":"false";
			} else if (request.e("ColumnHasStyle") && request.G()){
				return workbook.Id()?"true":"false";
			} else if (request.e("AllDimension")){
				if (request.G()){
					return workbook.IT();
				}
			} else if (request.e("CopyPrinterSetting")){
				if (! request.G()){
					workbook.hr(request.z());
				}
			} else {
				return base.hK(request);
			}
			// Handled names that produced no value, including every write, end here with an empty
			// string.
			return "";
		}

		/// <summary>
		/// Without a QaG owner the code and message are dropped.
		/// </summary>
		public override void NR(int code, string message){
			if (callback != null){
				callback.NR(code, message);
			}
		}

		public  void E(string name, string arguments, string[] result){
			if (callback != null){
				callback.E(name, arguments, result);
			}
		}

		/// <summary>
		/// args must hold at least one element, and args[0] must be a string. For args {"sum", 1,
		/// 2}, joined becomes "1,2" and E is called with ("sum", "1,2", result).
		/// </summary>
		public  object hw(object[] args){
			string joined;
			joined = "";
			// Starts at 1 because args[0] is the name given to E. No comma follows the last
			// element, and with only one element joined stays "".
			for (int index = 1; index < args.Length; index++){
				joined = joined + args[index];
				if (index != args.Length - 1){
					joined += ",";
				}
			}
			// A one-slot array lets the callback write its answer into result[0]. Without a
			// callback, or if the callback writes nothing, "" is returned.
			string[] result = new string[1];
			result[0] = "";
			E((string) args[0], joined, result);
			return result[0];
		}
	}
}

namespace rxo150M{
	internal sealed class QaH: QaV, Qax{
		 /// <summary>
		 /// Set from the start of f until n finishes; while it is non-null, f throws code 555.
		 /// </summary>
		 private QxT entryManager;

		 private QYr workbookPart;

		 private QYW relationshipPart;

		 private QYB sharedStringPart;

		 private QYL worksheetPart;

		 private QYn stylePart;

		 /// <summary>
		 /// Null unless the owner implements Qax, in which case NR forwards to it.
		 /// </summary>
		 private Qax callback = null;

		 public QaH(object owner, object context): base(context){
			if (owner is Qax){
				callback = (Qax)owner;
			}
		}

		 public  void f(string fileName, string sheetName){
			if (entryManager != null){
				throw new QSc(555, "The component is busy, please close it first.");
			}
			if (QSU.rJ(fileName)){
				throw new QSc(552, "Please specify a file name");
			}
			if (QSU.rJ(sheetName)){
				throw new QSc(553, "Please specify a sheet name");
			}
			// Assigned before any part is loaded. If a later step throws, entryManager stays set,
			// and further f calls fail with 555 until n is called.
			entryManager = new QxT(((Qak) this).V);
			try{
				// Every load failure is rethrown as code 551, with the inner message appended
				// after a text naming the step.
				entryManager.T(fileName);
			} catch (QSc error) {
				throw new QSc(551, "Error loading file: " + (error.U()));
			}
			workbookPart = entryManager.p();
			try{
				workbookPart.f();
			} catch (QSc error) {
				throw new QSc(551, "Error loading workbook part: " + (error.U()));
			}
			relationshipPart = entryManager.l();
			try{
				relationshipPart.f();
			} catch (QSc error) {
				throw new QSc(551, "Error loading relationship part: " + (error.U()));
			}
			sharedStringPart = entryManager.e();
			try{
				sharedStringPart.f();
			} catch (QSc error) {
				throw new QSc(551, "Error loading shareString part: " + (error.U()));
			}
			stylePart = entryManager.O();
			try{
				stylePart.f();
			} catch (QSc error) {
				throw new QSc(551, "Error loading style part:" + (error.U()));
			}
			// Needs the already loaded workbookPart and relationshipPart, which is why those two
			// are loaded first.
			worksheetPart = entryManager.e(sheetName, workbookPart, relationshipPart);
			try{
				worksheetPart.f();
			} catch (QSc error) {
				throw new QSc(551, "Error loading worksheet part: " + (error.U()));
			}
		}

		 public  void n(){
			// Returns at once when f never created the entry manager, so calling n twice does
			// nothing the second time.
			if (entryManager == null){
				return;
			}
			// Each part closes in its own try, so a failure is reported through NR with code 554
			// and does not stop the later parts from closing.
			if (workbookPart != null){
				try{
					workbookPart.Q();
				} catch (System.Exception error) {
					NR(554, "Workbook part close error: " + (QSc.f(error)));
				}
				workbookPart = null;
			}
			if (relationshipPart != null){
				try{
					relationshipPart.Q();
				} catch (System.Exception error) {
					NR(554, "Workbook part close error: " + (QSc.f(error)));
				}
				relationshipPart = null;
			}
			if (worksheetPart != null){
				try{
					((QYo)worksheetPart).Q();
				} catch (System.Exception error) {
					NR(554, "Worksheet part close error: " + (QSc.f(error)));
				}
				worksheetPart = null;
			}
			if (sharedStringPart != null){
				try{
					sharedStringPart.Q();
				} catch (System.Exception error) {
					NR(554, "ShareString part close error: " + (QSc.f(error)));
				}
				sharedStringPart = null;
			}
			if (stylePart != null){
				try{
					stylePart.Q();
				} catch (System.Exception error) {
					NR(554, "Style part close error: " + (QSc.f(error)));
				}
			}
			// The entry manager closes after its parts, and its own failure is also reported
			// rather than thrown.
			try{
				entryManager.H();
			} catch (System.Exception error) {
				NR(554, "EntryManager close error: " + (QSc.f(error)));
			}
			entryManager = null;
		}

		 /// <summary>
		 /// These accessors call EnsureOpen first, so before f has assigned a worksheet part, or
		 /// after n, they throw code 551.
		 /// </summary>
		 public  bool G(){
			bool result;
			EnsureOpen();
			result = worksheetPart.Q();
			return result;
		}

		 public  int e(){
			int result;
			EnsureOpen();
			result = worksheetPart.H();
			return result;
		}

		 public  int x(){
			int result;
			EnsureOpen();
			result = worksheetPart.r();
			return result;
		}

		 public  string M(){
			string result;
			EnsureOpen();
			// Formatting relies on the style part loaded in f.
			result = worksheetPart.W(stylePart);
			return result;
		}

		 public  string f(int index){
			string result;
			EnsureOpen();
			result = worksheetPart.A(index, stylePart);
			return result;
		}

		 public  string H(){
			string result;
			EnsureOpen();
			// Text lookup relies on the shared string part loaded in f.
			result = worksheetPart.A(sharedStringPart);
			return result;
		}

		public override void NR(int code, string message){
			if (callback != null){
				callback.NR(code, message);
			}
		}

		/// <summary>
		/// Both names are read-only and need their part to exist; otherwise, or on a write, the
		/// method returns "".
		/// </summary>
		protected internal override string hK(QSi request){
			if (request.e("Use1904")){
				if (request.G() && workbookPart != null){
					return workbookPart.C()?"true":"false";
				}
			} else if (request.e("Dimension")){
				if (request.G() && worksheetPart != null){
					return worksheetPart.Y();
				}
			} else {
				return base.hK(request);
			}
			return "";
		}

		 /// <summary>
		 /// Checks only worksheetPart, which f assigns after all the other parts and n sets back to
		 /// null.
		 /// </summary>
		 private  void EnsureOpen(){
			if (worksheetPart == null){
				throw new QSc(551, "Please open a file first");
			}
		}
	}
}
