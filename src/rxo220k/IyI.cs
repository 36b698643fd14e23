/*
 * Holds two Jlf collections, an IyJ, an enabled flag and dso, which starts empty; Clone is
 * shallow, so clones share those objects.
 */
namespace rxo220k {
  class IyI : IXz {
    private Jlf items;
    public Jlf N;
    public string dso;
    private bool enabled;
    private IyJ declaration;
    public IyI() {
      items = new Jlf();
      N = new Jlf();
      declaration = new IyJ();
      enabled = true;
      dso = "";
    }
    public override object Clone() {
      return MemberwiseClone();
    }
  }
}
