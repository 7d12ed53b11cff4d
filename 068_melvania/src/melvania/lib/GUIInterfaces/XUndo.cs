/*
 * Holds a type, a method name and an argument array given at construction and exposes them
 * read-only; nothing here invokes that method.
 */
using System;

namespace melvania.lib.GUIInterfaces
{
  public class XUndo
  {
    protected System.Type my_tp;
    protected string my_meth;
    protected object[] my_args;
    public object Obj
    {
      get { return my_tp; }
    }
    public System.Type ObjType
    {
      get { return my_tp; }
    }
    public string ObjMeth
    {
      get { return my_meth; }
    }
    public object[] ObjArgs
    {
      get { return my_args; }
    }
    public XUndo(System.Type tp, string meth, object[] args)
    {
      my_tp = tp;
      my_meth = meth;
      my_args = args;
    }
  }
}
