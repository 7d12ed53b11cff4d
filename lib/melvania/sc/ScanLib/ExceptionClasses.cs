using System;

namespace melvania.sc.ScanLib
{
  /// <summary>
  /// Exception to mark invokation of disabled block
  /// </summary>
  public class DisabledBlockException : ApplicationException
  {
    public string BlkName;
    public DisabledBlockException(string blkName)
      : this(blkName, null)
    {
    }
    /// <summary>
    /// A null msg gives a default message without the block name, so callers must read BlkName.
    /// </summary>
    public DisabledBlockException(string blkName, string msg)
      : base(msg == null ? "Disabled block invokation" : msg)
    {
      this.BlkName = blkName;
    }
  }

  /// <summary>
  /// Excception to mark invokation of block requiring
  /// HW call, without defI immediate object set
  /// </summary>
  public class NoHardwareCallException : ApplicationException
  {
    public string BlkName;
    public NoHardwareCallException(string blkName)
      :this(blkName, null)
    {
    }
    /// <summary>
    /// A null msg gives a default message ending with blkName. Any other msg is used as given.
    /// </summary>
    public NoHardwareCallException(string blkName, string msg)
      : base(msg == null ? "Unavailable block invokation: "+blkName : msg)
    {
      this.BlkName = blkName;
    }
  }
}
