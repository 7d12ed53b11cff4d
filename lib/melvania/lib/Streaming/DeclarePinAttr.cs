/*
 * Class attributes that declare the pins a filter type gets; Instance turns each one into a pin
 * object for a given host filter. AllowMultiple lets one class declare several pins, and Inherited
 * passes the declarations on to subclasses. DeclarePinLink only records a pin name and the name it
 * links to.
 */
using System;
using System.Reflection;

namespace melvania.lib.Streaming {
[AttributeUsage(AttributeTargets.Class,
    Inherited = true, AllowMultiple = true)]
public abstract class DeclarePinAttr : Attribute {
    protected Type m_Type;
    protected string m_Name;

    public abstract IPin Instance(IFilter host);
    public DeclarePinAttr(string name, Type type) {
        m_Name = name;
        m_Type = type;
    }
}
[AttributeUsage(AttributeTargets.Class,
    Inherited = true, AllowMultiple = true)]
public class DeclarePinLink : Attribute {
    string m_Link;
    string m_Name;

    public string Link {get {return m_Link;}}
    public string Name {get {return m_Name;}}
    public DeclarePinLink(string name, string linkto) {
        m_Name = name;
        m_Link = linkto;
    }
}
[AttributeUsage(AttributeTargets.Class,
    Inherited = true, AllowMultiple = true)]
public class DeclareInPin : DeclarePinAttr {
    private int m_Pool;

    public DeclareInPin(string name, Type type, int pool) : base(name, type) {
        m_Pool = pool;
    }
    /// <summary>
    /// Creates the pin type through reflection with host, name and pool as arguments, so that type
    /// needs a constructor (public or not) taking those three values. The result is null when the
    /// created object is not an IPin.
    /// </summary>
    override public IPin Instance(IFilter host) {
        Object[] args = { host, m_Name, m_Pool } ;
        return m_Type.InvokeMember(null,
                        BindingFlags.CreateInstance | BindingFlags.Instance
                      | BindingFlags.Public | BindingFlags.NonPublic,
                      null, null, args) as IPin;
    }
}
[AttributeUsage(AttributeTargets.Class,
    Inherited = true, AllowMultiple = true)]
public class DeclareBaseOutPin : DeclarePinAttr {
    public DeclareBaseOutPin(string name) : base(name, typeof(BaseOutputPin)) {
    }
    override public IPin Instance(IFilter host) {
        return new BaseOutputPin(host, m_Name);
    }
}
}
