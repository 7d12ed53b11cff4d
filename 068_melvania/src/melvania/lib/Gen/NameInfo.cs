/*
 * Pairs a string name with an arbitrary info object as a value type, where a null name marks the
 * empty None value. Equality and hashing use the name's string value and the info's reference,
 * while ordering looks only at names and puts None first.
 */
namespace melvania.lib.Gen
{
  #region NameInfo
  public struct NameInfo : System.IComparable
  {
    public static readonly NameInfo None = new NameInfo(null, "no name info");
    public string Name
    {
      get { return m_name; }
    }
    public object Info
    {
      get { return m_info; }
    }
    public bool IsNone
    {
      get { return null == m_name; }
    }
    public NameInfo(string n, object i)
    {
      m_name = n;
      m_info = i;
    }
    public override int GetHashCode()
    {
      // Every None hashes to 0, whatever its info holds.
      if (IsNone) return 0;
      int a = m_name.GetHashCode();
      if (m_info != null) a ^= ~m_info.GetHashCode();
      return a;
    }
    public override bool Equals(object x)
    {
      if (x is NameInfo) return Equals((NameInfo)x);
      return false;
    }
    public bool Equals(NameInfo ni)
    {
      if (IsNone) return ni.IsNone;
      // Info is compared by reference, so two separately boxed equal values count as different.
      if (Name.Equals(ni.Name)) return Info == ni.Info;
      return false;
    }
    public static bool operator == (NameInfo na, NameInfo nb)
    {
      return na.Equals(nb);
    }
    public static bool operator != (NameInfo na, NameInfo nb)
    {
      return !na.Equals(nb);
    }
    public override string ToString()
    {
      return string.Format("#<NameInfo {0} : {1}>", Name, Info);
    }
    int System.IComparable.CompareTo(object x)
    {
      NameInfo a = (NameInfo)x;
      if (IsNone) {
        if (!a.IsNone) return -1;
        return 0;
      }
      // A None argument sorts before this one, because string CompareTo with null returns a
      // positive value.
      return Name.CompareTo(a.Name);
    }
    private string m_name;
    private object m_info;
  }
  #endregion
}
