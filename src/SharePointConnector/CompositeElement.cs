/*
 * Models one EDI element that is either simple, holding text, or composite, holding ordered child
 * elements in the inherited list. An optional schema definition supplies its id, its description
 * and the component definitions. Children get definitions by position through AddChild, Assign and
 * GetOrCreateChild. Writing and validation recurse through the children. Inside this class
 * GetCount returns the definition and Clear reports whether the element is composite, while
 * base.GetCount and base.Clear act on the child list.
 */
using System.Text;
using System.Runtime.CompilerServices;

namespace SharePointConnector{
	internal sealed class CompositeElement : ChildList {
		private string text;
		private string id;
		private string description;
		/// <summary>
		/// A null definition means no schema: the element counts as optional, and GetMaxComponents
		/// allows up to 999999999 children.
		/// </summary>
		private ElementDefinition definition;
		/// <summary>
		/// When set, GetValue prefers the description and GetDisplayValue uses the definition's id.
		/// SetCompact pushes the flag to all current children.
		/// </summary>
		private bool compact;
		private int offset;

		public CompositeElement() {
			this.text = "";
			this.definition = null;
			this.compact = false;
			this.offset = 0;
			this.description = "";
			this.id = "";
		}
		public void SetDefinition(ElementDefinition b) {
			this.Bind(b, "");
		}
		/// <summary>
		/// Rebinds to a new definition and text, dropping every child and resetting offset. Null
		/// text becomes empty, and a null definition clears id and description, so a reused element
		/// keeps nothing from its previous binding.
		/// </summary>
		public void Bind(ElementDefinition b, string c) {
			this.definition = b;
			this.text = (c == null ? "" : c);
			this.offset = 0;
			base.Clear();
			if (this.definition!=null) {
				this.id = this.definition.GetId();
				this.description = this.definition.GetDescription();
			}
			else {
				this.id = "";
				this.description = "";
			}
		}
		/// <summary>
		/// Example: id A, description B and compact true give B. With compact false or an empty
		/// description, A is returned.
		/// </summary>
		public string GetValue() {
			if (!this.compact || this.description.Length<=0) {
				return this.id;
			}
			return this.description;
		}
		/// <summary>
		/// With compact on and a definition present, the definition's id wins over a raw id set by
		/// SetRawValue. Otherwise it returns the stored id, falling back to the description when
		/// the id is empty.
		/// </summary>
		public string GetDisplayValue() {
			if (this.compact && this.GetCount() != null) {
				return this.GetCount().GetId();
			}
			if (!ByteArrayHelper.IsEmpty(this.id)) {
				return this.id;
			}
			return this.description;
		}
		public void SetRawValue(string b) {
			this.id = b;
		}
		public void SetCompact(bool b) {
			this.compact = b;
			for (int c = 0; c<base.GetCount(); c++) {
				this.GetAt(c).SetCompact(this.compact);
			}
		}
		public string GetText() {
			return this.text;
		}
		public void SetText(string b) {
			this.text = b;
			if (this.text == null) {
				this.text = "";
			}
		}
		/// <summary>
		/// Reads the text of an existing child only. An index at or past the child count throws the
		/// index error named after GetValue.
		/// </summary>
		public string GetComponentValue(int b) {
			if (b>=base.GetCount()) {
				throw EdiErrors.IndexError(this.GetValue(), b);
			}
			return this.GetAt(b).GetText();
		}
		/// <summary>
		/// Unlike reads, writes may target a child that does not exist yet, up to the definition's
		/// component count, and any missing children are created on the way.
		/// </summary>
		public void SetComponentValue(int b, string c) {
			if (b<0 || b>=this.GetMaxComponents()) {
				throw EdiErrors.IndexError(this.GetValue(), b);
			}
			this.GetOrCreateChild(b).SetText(c);
		}
		/// <summary>
		/// Hides ChildList.GetCount and returns the bound definition, which may be null. Code that
		/// needs the child count uses base.GetCount or GetChildCount.
		/// </summary>
		public new ElementDefinition GetCount() {
			return this.definition;
		}
		/// <summary>
		/// Unlike Bind, this keeps text and children and only re-derives id and description. When
		/// the definition is composite, it recursively gives child i the definition's component i.
		/// A null definition leaves id and description as they were.
		/// </summary>
		public void Assign(ElementDefinition b) {
			this.definition = b;
			if (this.definition!=null) {
				this.id = this.definition.GetId();
				this.description = this.definition.GetDescription();
				if (this.definition.IsComposite()) {
					CompositeDefinition c = (CompositeDefinition) this.definition;
					for (int d = 0; d<base.GetCount(); d++) {
						this.GetAt(d).Assign(c.GetComponent(d));
					}
				}
			}
		}
		/// <summary>
		/// Hides ChildList.Clear and removes nothing. It answers whether the element is composite:
		/// from the definition when there is one, otherwise true only if children exist.
		/// </summary>
		public new bool Clear() {
			if (this.definition!=null) {
				return this.definition.IsComposite();
			}
			return base.GetCount()>0;
		}
		public CompositeElement GetChildOrNull(int b) {
			if (base.GetCount()<=b) {
				return null;
			}
			return this.GetAt(b);
		}
		public int GetChildCount() {
			return base.GetCount();
		}
		/// <summary>
		/// Counts the children left after dropping trailing empty ones that may be omitted, which
		/// is when this element or that child is optional. Example: four children whose last two
		/// are empty and optional give 2; a non-empty child stops the scan.
		/// </summary>
		public int GetTrimmedCount() {
			int b = base.GetCount();
			while (b>0) {
				CompositeElement child = this.GetAt(b - 1);
				if (!child.IsEmpty() || !this.IsOptional() && !child.IsOptional()) {
					break;
				}
				b--;
			}

			return b;
		}
		public bool IsOptional() {
			return this.definition==null || this.definition.IsOptional();
		}
		public bool IsEmpty() {
			return this.text==null || this.text.Length == 0;
		}
		/// <summary>
		/// A child without a definition gets the component definition for the position it is about
		/// to take, so children must be added in order. A simple parent definition turns any child
		/// into error 1099.
		/// </summary>
		public void AddChild(CompositeElement b) {
			int c = base.GetCount();
			if (b.GetCount() == null && this.definition!=null) {
				if (this.definition.IsComposite()) {
					CompositeDefinition d = (CompositeDefinition) this.definition;
					b.Assign(d.GetComponent(c));
				}
				else {
					string g = "Schema says component " + this.GetValue() + " is simple, but document contains composites.";
					throw new CodecException(1099, g);
				}
			}
			this.Add(b);
		}
		/// <summary>
		/// Simple elements write their text unless they are optional and empty. Composites write
		/// their children joined by the component separator, with none after the last. With c true
		/// all children are written; otherwise omissible trailing ones are trimmed first, e.g.
		/// three children with an empty optional third write child0, separator, child1.
		/// </summary>
		public void WriteTo(EdiDelimiters b, bool c, StringBuilder d) {
			if (!this.Clear()) {
				if (!this.IsOptional() || !this.IsEmpty()) {
					IEdiFormat.WriteElement((SimpleElementDefinition) this.definition, this.GetText(), b, d);
				}
				return ;
			}
			int g = ((!c) ? (this.GetTrimmedCount()) : (this.GetChildCount()));
			for (int j = 0; j<g; j++) {
				this.GetAt(j).WriteTo(b, c, d);
				if (j<g - 1) {
					d.Append(b.GetComponentSeparator());
				}
			}
		}
		/// <summary>
		/// The simple branch casts the definition to SimpleElementDefinition, so a non-composite
		/// element is expected to carry a simple definition.
		/// </summary>
		public void Validate(EdiSegment b, int c, IErrorReporter d) {
			if (this.Clear()) {
				this.ValidateComponents(b, c, d);
			}
			else {
				EdiSegment.ValidateElement(b, d, (SimpleElementDefinition) this.definition, this.GetText(), c, 0);
			}
		}
		/// <summary>
		/// Compact is set before any children are added, so it reaches only the copy itself; each
		/// cloned child carries its own flag. Composite copies do not take the text, while simple
		/// copies do.
		/// </summary>
		public override object Clone() {
			CompositeElement copy = new CompositeElement();
			copy.definition = this.definition;
			copy.id = this.id;
			copy.description = this.description;
			copy.SetCompact(this.compact);
			if (this.Clear()) {
				for (int i = 0; i<base.GetCount(); i++) {
					// Children are copied, so the clone holds its own component objects.
					copy.AddChild((CompositeElement) this.GetAt(i).Clone());
				}
			}
			else {
				copy.text = this.text;
			}
			return copy;
		}
		/// <summary>
		/// Returns child b, creating it if absent. When b lies past the end, each gap position from
		/// the current count up to b is filled with a new child bound to that position's component
		/// definition. Example: two children and b = 4 add fillers at 2 and 3, then the new child
		/// at 4. A null entry inside the list is replaced in place.
		/// </summary>
		private CompositeElement GetOrCreateChild(int b) {
			CompositeDefinition schema = (CompositeDefinition) this.definition;
			int count = base.GetCount();
			CompositeElement element = null;
			if (b<count) {
				element = this.GetAt(b);
			}
			if (element == null) {
				element = new CompositeElement();
				this.ApplyDefinition(element, schema, b);
				if (b<count) {
					this.SetAt(element, b);
				}
				else if (b >= count) {
					for (int i = count; i<b; i++) {
						CompositeElement filler = new CompositeElement();
						this.ApplyDefinition(filler, schema, i);
						this.Add(filler);
					}
					this.Add(element);
				}

				element = this.GetAt(b);
			}
			return element;
		}
		private int GetMaxComponents() {
			if (this.definition != null) {
				return ((CompositeDefinition) this.definition).GetComponentCount();
			}
			return 999999999;
		}
		/// <summary>
		/// A null schema leaves the element unbound, which is the case when this element has no
		/// definition.
		/// </summary>
		private void ApplyDefinition(CompositeElement b, CompositeDefinition c, int d) {
			if (c!=null) {
				b.SetDefinition(c.GetComponent(d));
			}
		}
		/// <summary>
		/// Adapts to IErrorReporter.ReportError, taking position and tag from the segment and
		/// passing the fixed values "000" and "8".
		/// </summary>
		private void ReportComponentError(IErrorReporter b, int c, string d, EdiSegment g, string j, int n, int r, int t) {
			b.ReportError(c, d, g.GetPosition(), g.GetTag(), "000", "8", j, n, r, t);
		}
		/// <summary>
		/// Skips everything when no reporter is given, and for an optional composite with no
		/// children or an empty first child. Otherwise each child is validated with its 1-based
		/// position. Then only the first component beyond the present children is checked: e.g.
		/// five defined components with three present checks the fourth and reports error 13 if it
		/// is required.
		/// </summary>
		private void ValidateComponents(EdiSegment b, int c, IErrorReporter d) {
			if (d == null) {
				return;
			}
			if (this.IsOptional()) {
				if (base.GetCount()<=0) {
					return;
				}
				if (this.GetAt(0).IsEmpty()) {
					return;
				}
			}
			for (int i = 0; i<base.GetCount(); i++) {
				this.GetAt(i).Validate(b, i + 1, d);
			}
			if (this.definition!=null) {
				CompositeDefinition composite = (CompositeDefinition) this.definition;
				if (composite.GetComponentCount()>base.GetCount()) {
					ElementDefinition missing = composite.GetComponent(base.GetCount());
					if (!missing.IsOptional()) {
						string g = "Sub component " + missing.GetId() + " is required, but it's missing.";
						this.ReportComponentError(d, 13, g, b, "1", c, b.GetLine(c), b.GetColumn(c));
						return ;
					}
				}
			}
		}
	}
}
