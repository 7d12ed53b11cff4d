/*
 * Uses reflection to map a type's public instance fields tagged with ColumnAttribute to three
 * lookups: by id, by column name and by column number. DefineAccess must run first and rebuilds
 * all of them. Positional access by number serves whole rows, and SetArray parses text fields
 * according to each field's type. Access by id or name reads and writes single fields on any
 * instance of that type.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Globalization;
using norlania.lib.math;

namespace melvania.lib.ReflectiveRows
{
  public class SmartRow
  {
    /// <summary>
    /// Starts empty, so by-name or by-id calls before DefineAccess throw "Can't …", while
    /// positional calls hit a null fieldsByNum.
    /// </summary>
    private Hashtable fieldsByNames = new Hashtable(100);
    private Hashtable fieldsByIds = new Hashtable(100);

    private ColumnInfo[] fieldsByNum;

    public SmartRow()
    {}

    public void DefineAccess(System.Type t)
    {
      fieldsByNames = new Hashtable(100);
      fieldsByIds = new Hashtable(100);
      Hashtable nums = new Hashtable(100);
      FieldInfo [] fia =
          t.GetFields(BindingFlags.GetField | 
                      BindingFlags.Public | 
                      BindingFlags.Instance);
      for(int i=0; i<fia.Length; ++i) {
          // Only the first ColumnAttribute directly on the field is used.
          object[] attrs = fia[i].GetCustomAttributes(typeof(ColumnAttribute),false);
          if ( attrs != null && attrs.Length != 0 ) {
            ColumnAttribute ca = (ColumnAttribute) attrs[0];
            ColumnInfo ci = new ColumnInfo();
            ci.id = ca.id;
            ci.column = ca.column;
            ci.description = ca.description;
            ci.comment = ca.comment;
            ci.num = ca.Number;
            ci.format = ca.format;
            ci.parseFormat = ca.parseFormat;
            ci.fieldInfo = t.GetField(fia[i].Name);
            // Hashtable.Add throws ArgumentException on a duplicate id, column name or number; the
            // tables are then left partly filled.
            fieldsByIds.Add(ci.id, ci);
            fieldsByNames.Add(ci.column, ci);
            nums.Add(ci.num, ci);
          }
      }
      // Stays -1 when no field is tagged, which gives a zero-length array.
      int maxnum=-1;
      foreach( int num in nums.Keys) {
        if( num > maxnum ) {
          maxnum = num;
        }
      }
      // Sized by the highest number, and gaps stay null: numbers 0, 1 and 3 give length 4 with
      // slot 2 empty, and positional access to slot 2 throws NullReferenceException. Negative
      // numbers never reach the array.
      fieldsByNum = new ColumnInfo[maxnum+1];
      for( int num=0; num <=maxnum; ++num ) {
        if( nums.ContainsKey(num) ) {
          fieldsByNum[num] = (ColumnInfo)nums[num];
        }
      }
    }
    
    public object GetByName(object inst, string name)
    {
      if( fieldsByNames.Contains(name) ) {
        return ((ColumnInfo)fieldsByNames[name]).fieldInfo.GetValue(inst);
      } else {
        throw new ApplicationException("Can't get " + name);
      }
    }

    public void SetByName(object inst, string name, object val)
    {
      if( fieldsByNames.Contains(name) ) {
        ((ColumnInfo)fieldsByNames[name]).fieldInfo.SetValue(inst, val);
      } else {
        throw new ArgumentOutOfRangeException("Can't set " + name);
      }
    }
    
    public object GetById(object inst, string id)
    {
      if( fieldsByIds.Contains(id) ) {
        return ((ColumnInfo)fieldsByIds[id]).fieldInfo.GetValue(inst);
      } else {
        throw new ArgumentOutOfRangeException("Can't get " + id);
      }
    }

    public void SetById(object inst, string id, object val)
    {
      if( fieldsByIds.Contains(id) ) {
        ((ColumnInfo)fieldsByIds[id]).fieldInfo.SetValue(inst, val);
      } else {
        throw new ArgumentOutOfRangeException("Can't set " + id);
      }
    }
    
    public object[] GetArray(object inst)
    {
      object [] p = new object[fieldsByNum.Length];
      for(int i=0; i<fieldsByNum.Length; ++i) {
        p[i] = fieldsByNum[i].fieldInfo.GetValue(inst);
      }
      return p;
    }

    public void SetArray(object inst, string[] data)
    {
      IFormatProvider ifp = NumberFormatInfo.InvariantInfo;
      for(int i=0; i<fieldsByNum.Length; ++i) {
        // Shorter data fills only the leading columns, and extra data is ignored.
        if( i == data.Length ) {
          break;
        }
        FieldInfo fi = fieldsByNum[i].fieldInfo;
        // Fields of types other than string, int, double and DateTime are left unchanged.
        if( fi.FieldType.Equals(typeof(string)) ) {
          fi.SetValue(inst, data[i]);
        } else if( fi.FieldType.Equals(typeof(int)) ) {
          fi.SetValue(inst, int.Parse(data[i], ifp));
        } else if( fi.FieldType.Equals(typeof(double)) ) {
          fi.SetValue(inst, InvDouble.Parse(data[i]));
        } else if( fi.FieldType.Equals(typeof(DateTime)) ) {
          ColumnInfo ci = fieldsByNum[i];
          // Parsed with the column's own parseFormat, allowing surrounding whitespace.
          DateTime t = DateTime.ParseExact(data[i], ci.parseFormat, ifp,
	            DateTimeStyles.AllowWhiteSpaces);
          fi.SetValue(inst, t);
        }
      }
    }
    
    public string PrintValue(object inst, string id)
    {
      // An unknown id, or a null field value without a format, throws NullReferenceException.
      ColumnInfo ci = (ColumnInfo)fieldsByIds[id];
      object v = ci.fieldInfo.GetValue(inst);
      if( ci.format != null ) {
        IFormatProvider ifp = CultureInfo.InvariantCulture;
        // The column format is spliced into a composite format, e.g. "F2" gives "{0:F2}", turning
        // 3.14159 into "3.14" in invariant culture.
        return string.Format(ifp, "{0:" + ci.format + "}", v);
      }
      return v.ToString();
    }
    
    public object GetNth(object inst, int num)
    {
      // Only the upper bound is checked; a negative index throws IndexOutOfRangeException from the
      // array.
      if( num >= fieldsByNum.Length ) {
        throw new ArgumentOutOfRangeException("Wrong index of data");
      }
      return fieldsByNum[num].fieldInfo.GetValue(inst);
    }

    public void SetNth(object inst, int num, object val)
    {
      if( num >= fieldsByNum.Length ) {
        throw new ArgumentOutOfRangeException("Wrong index of data");
      }
      fieldsByNum[num].fieldInfo.SetValue(inst, val);
    }
    
    public ColumnInfo this[int i]
    {
      get { return fieldsByNum[i]; }
    }
    
    public ColumnInfo this[string id]
    {
      // An unknown id returns null here, whereas GetById throws.
      get { return (ColumnInfo)fieldsByIds[id];}
    }
    
    public ColumnInfo GetInfoByName(string name)
    {
      return (ColumnInfo)fieldsByNames[name];
    }
    
    public int Length
    {
      get { return fieldsByNum.Length; }
    }
  }//class SmartRow
}
