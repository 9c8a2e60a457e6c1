/*
 * Builds in-memory lookups for document metadata from rows read through an IDataReader. Tuple
 * copies one row's values and can link itself under a parent, so a tree of tuples mirrors the
 * query results. StateNameCollection and StatePropertyCollection walk a tuple's children to build
 * their items and index each item's list position by SID. StatePropertyCollection consumes a run
 * of consecutive children whose relation is "state2prop", advancing an index shared with its
 * caller. It fills its per-property and per-state lists later, through a request queued with
 * Document.DefferRequest, and until that runs those lists are empty.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data; 

namespace Aladdin.Kernel.Reflection
{

///////////////////////////////////////////////////////////////////////////////
// StateNameCollection
///////////////////////////////////////////////////////////////////////////////
public class StateNameCollection : System.Collections.ReadOnlyCollectionBase,
                                   System.IDisposable
{
  //////////////////////////////////////////////////////////////////////////////
  // Private
  //////////////////////////////////////////////////////////////////////////////
  private System.Collections.Specialized.ListDictionary _sid2item;

  //////////////////////////////////////////////////////////////////////////////
  // Public
  //////////////////////////////////////////////////////////////////////////////
  public StateName this[int index]
  {
    get { return (StateName)InnerList[index]; }
  }

  /// <summary>
  /// Looks up the position stored for sid and returns the item there. An unknown sid yields null
  /// from the dictionary, so reading its Value throws, and the catch turns that or any other
  /// failure into an AladdinException that records the requested identifier.
  /// </summary>
  public StateName this[string sid]
  {
    get
    {
      try { return this[((BoxedInt)_sid2item[sid]).Value]; }

      catch (Exception exc)
      {
        Aladdin.Services.AladdinException exception = null;

	exception = new Aladdin.Services.AladdinException(
          "Наименование статуса не найдено.", exc);	
        exception.AddParameter("Идентификатор", sid);
	throw exception;
      }
    }
  }

  //////////////////////////////////////////////////////////////////////////////
  // Constructor
  //////////////////////////////////////////////////////////////////////////////
  internal StateNameCollection(Tuple data)
  {
    StateName item = null;

    _sid2item = new ListDictionary();
    
    // Children are taken in order, so each item's InnerList position equals its child index in
    // data; a tuple with no children leaves the collection empty.
    for (int i = 0; i < data.ChildCount; i++)
    {
      item = new StateName(data.GetChild(i));
      // InnerList.Add returns the new item's position, which is boxed and stored under its SID; a
      // second child with the same SID makes ListDictionary.Add throw and aborts construction.
      _sid2item.Add(item.SID, new BoxedInt(InnerList.Add(item)));
    }    
  }

  //////////////////////////////////////////////////////////////////////////////
  // IDisposable
  //////////////////////////////////////////////////////////////////////////////
  public virtual void CopyTo(Array array)
  { InnerList.CopyTo(array); }

  public virtual void CopyTo(int index, Array array, int start, int count)
  { InnerList.CopyTo(index, array, start, count); }

  public virtual void CopyTo(Array array, int start)
  { InnerList.CopyTo(array, start); }

  /// <summary>
  /// Disposes every non-null item and then empties both the SID map and the list, so a second call
  /// finds nothing left to dispose.
  /// </summary>
  public void Dispose()
  {
    foreach (StateName item in InnerList)
      if (item != null) item.Dispose();
      
    if (_sid2item != null) _sid2item.Clear();
    InnerList.Clear(); 
  }  
}

///////////////////////////////////////////////////////////////////////////////
// StatePropertyCollection
///////////////////////////////////////////////////////////////////////////////
public class StatePropertyCollection : System.Collections.ReadOnlyCollectionBase,
                                       System.IDisposable
{
  //////////////////////////////////////////////////////////////////////////////
  // Private
  //////////////////////////////////////////////////////////////////////////////
  private Hashtable _state2items;
  /// <summary>
  /// Together with _state2items, maps each Property (and each State) of the document type to an
  /// ArrayList of boxed InnerList positions; the keys are set in Initialize, but the lists stay
  /// empty until DefferedInitialize runs.
  /// </summary>
  private Hashtable _prop2items;
  /// <summary>
  /// Maps an access SID to its boxed InnerList position; the same BoxedInt object is later shared
  /// by the property and state lists.
  /// </summary>
  private Hashtable _sid2item;  

  //////////////////////////////////////////////////////////////////////////////
  // Public
  //////////////////////////////////////////////////////////////////////////////
  public StateProperty this[int index]
  {
    get { return (StateProperty)InnerList[index]; }
  }

  public StateProperty this[string sid]
  {
    get
    {
      try { return this[((BoxedInt)_sid2item[sid]).Value]; }

      catch (Exception exc)
      {
        Aladdin.Services.AladdinException exception = null;

	exception = new Aladdin.Services.AladdinException(
          "Допуск к свойству не найден.", exc);	
        exception.AddParameter("Идентификатор", sid);
	throw exception;
      }
    }
  }  

  /// <summary>
  /// Returns one property's accesses as a new array: a property not registered in Initialize gives
  /// null, and a registered one gives an empty array before DefferedInitialize has run.
  /// </summary>
  public StateProperty[] this[Property property]
  { get { return BuildAccessesList((ArrayList)_prop2items[property]); } }
  
  public StateProperty[] this[State state]
  { get { return BuildAccessesList((ArrayList)_state2items[state]); } }

  //////////////////////////////////////////////////////////////////////////////
  // Defference
  //////////////////////////////////////////////////////////////////////////////
  private void DefferedInitialize()
  {
    // Runs from the request queued at the end of Initialize, so it sees every access read there.
    // Each access's Property and State must be keys added in Initialize, because an absent key
    // makes the cast yield null and the Add call throw.
    BoxedInt      index  = null;
    
    foreach (StateProperty item in InnerList)
    {
      index = (BoxedInt)_sid2item[item.SID]; 

      ((ArrayList)_prop2items[item.Property]).Add(index);
      ((ArrayList)_state2items[item.State]).Add(index);
    }
  }       

  //////////////////////////////////////////////////////////////////////////////
  // Initialization
  //////////////////////////////////////////////////////////////////////////////
  private void Initialize(DocumentType type, Tuple data, ref int index)
  {
    StateProperty access = null;
    Tuple         item   = null;
    BoxedInt      idx    = null;
  
    _prop2items = new Hashtable(type.Properties.Count);
    _sid2item   = new Hashtable(type.Properties.Count * type.States.Count);
    _state2items  = new Hashtable(type.States.Count); 

    // Capacity covers the full property-by-state grid, e.g. 4 properties and 3 states reserve 12
    // slots, though fewer records may follow.
    InnerList.Capacity = type.Properties.Count * type.States.Count;

    foreach (Property property in type.Properties)
      _prop2items.Add(property, new ArrayList());

    foreach (State state in type.States)
      _state2items.Add(state, new ArrayList());

    // Устанавливаем первую запись
    item = data.GetChild(index);

    // Consumes consecutive children from the caller's index while their relation is state2prop.
    // GetChild returns null past the last child, which also ends the loop. On return, index points
    // at the first child not consumed, so the caller can continue reading from there.
    while ((item != null) && 
           (item.Relation == "state2prop"))
    {        
      access = new StateProperty(type, item);
      idx    = new BoxedInt(InnerList.Add(access));
      
      // A duplicate SID makes Hashtable.Add throw, leaving the collection partly filled.
      _sid2item.Add(access.SID, idx);      

      index++;
      item = data.GetChild(index);
    }    

    // Заявка 1. Заполняем данные
    Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
  } 

  //////////////////////////////////////////////////////////////////////////////
  // Constructor
  //////////////////////////////////////////////////////////////////////////////
  public StatePropertyCollection(DocumentType type, Tuple data, ref int index) 
  {   
    // The checks run before Initialize, which reads type.Properties.Count and type.States.Count to
    // size its tables.
    if (type == null) 
      throw new ArgumentNullException("DocumentType type", 
        "Для инициализации коллекции допусков необходим тип документа."); 
  
    if (type.Properties == null) 
      throw new ArgumentNullException("type.Actions", 
        "Перед инициализацией коллекции допусков необходимо инициализировать "
        + "коллекцию свойств."); 

    if (type.States == null) 
      throw new ArgumentNullException("type.States", 
        "Перед инициализацией коллекции допусков необходимо инициализировать "
        + "коллекцию состояний.");      
  
    Initialize(type, data, ref index);
  }  

  //////////////////////////////////////////////////////////////////////////////
  // Methods
  //////////////////////////////////////////////////////////////////////////////
  private StateProperty[] BuildAccessesList(ArrayList indicies)
  {
    StateProperty[] items = null;
    
    // A null list, meaning a key missing from the map, passes through as null rather than as an
    // empty array.
    if (indicies != null)            
    {
      items = new StateProperty[indicies.Count];
      
      for (int i = 0; i < indicies.Count; i++)      
        items[i] = this[((BoxedInt)indicies[i]).Value]; 
    }
    
    return items;
  } 

  /// <summary>
  /// Finds the first access for property whose State equals state and fails as soon as a requested
  /// flag is unset on it. When none matches, nothing fails and the result is the visible argument,
  /// so a state with no record counts as visible, enabled and mandatory. property must be a key of
  /// _prop2items, since a null list makes the foreach throw.
  /// </summary>
  private bool CheckAvailable(State state, Property property, 
                              bool visible, bool enabled, bool mandatory)  
  {    
    ArrayList     indicies = null;   
    StateProperty item     = null;

    indicies = (ArrayList)_prop2items[property];

    foreach (BoxedInt index in indicies)
    {
      item = this[index.Value];

      if (item.State == state)      
      {
        if (visible   && !item.Visible)   return false;
        if (enabled   && !item.Enabled)   return false;
        if (mandatory && !item.Mandatory) return false;
        break;
      }
    }
       
    // Every public caller passes visible as true, so this returns true whenever no checked flag
    // failed. Example: IsEnabled on an access with Visible true and Enabled false returns false at
    // the enabled check.
    return visible;    
  }

  public bool IsVisible(State state, Property property)
  { return CheckAvailable(state, property, true, false, false); }
  
  /// <summary>
  /// Visibility is checked too, so a hidden access fails IsEnabled even when its Enabled flag is
  /// set.
  /// </summary>
  public bool IsEnabled(State state, Property property)
  { return CheckAvailable(state, property, true, true, false); }

  /// <summary>
  /// Requires all three flags, so a mandatory but disabled access reports false.
  /// </summary>
  public bool IsMandatory(State state, Property property)
  { return CheckAvailable(state, property, true, true, true); }  

  //////////////////////////////////////////////////////////////////////////////
  // IDisposable
  //////////////////////////////////////////////////////////////////////////////
  public virtual void CopyTo(Array array)
  { InnerList.CopyTo(array); }

  public virtual void CopyTo(int index, Array array, int start, int count)
  { InnerList.CopyTo(index, array, start, count); }

  public virtual void CopyTo(Array array, int start)
  { InnerList.CopyTo(array, start); }

  public void Dispose()
  {
  }
}
    
///////////////////////////////////////////////////////////////////////////////
// Tuple
///////////////////////////////////////////////////////////////////////////////
public class Tuple
{
  //////////////////////////////////////////////////////////////////////////////
  // Private
  //////////////////////////////////////////////////////////////////////////////
  private object[]    _data;
  /// <summary>
  /// The parent link and child list form the tree; _children stays null until the first child
  /// registers itself.
  /// </summary>
  private Tuple       _parent;
  private ArrayList   _children;  

  //////////////////////////////////////////////////////////////////////////////
  // Public
  //////////////////////////////////////////////////////////////////////////////
  public Tuple Parent
  { get { return _parent; } }

  /// <summary>
  /// The named fields read fixed ordinals 0, 2, 3, 4 and 5 and call ToString directly, so a null
  /// value throws while DBNull gives an empty string; GetString is the null-tolerant alternative.
  /// </summary>
  public string SID
  { get { return _data[0].ToString(); } }

  public string Relation
  { get { return _data[2].ToString(); } }

  public string State
  { get { return _data[3].ToString(); } }

  public string Name
  { get { return _data[4].ToString(); } }

  public string Remark
  { get { return _data[5].ToString(); } }

  //////////////////////////////////////////////////////////////////////////////
  // Методы доступа к полям 
  ////////////////////////////////////////////////////////////////////////////// 
  public object this [int ordinal]
  { get { return _data[ordinal]; } }

  public int FieldCount
  { get { return _data.Length; } }

  public int ChildCount
  {
    get 
    {
      if (_children != null)      
        return _children.Count;
      
      return 0; 
    }
  }
  
  //////////////////////////////////////////////////////////////////////////////
  // Constructors
  //////////////////////////////////////////////////////////////////////////////
  private void Initialize(IDataReader reader, Tuple parent)
  {
    // Copies the reader's current row into the array, so the tuple keeps its values after the
    // reader advances; the reader must already be positioned on a row.
    _data = new object[reader.FieldCount];
    reader.GetValues(_data);

    // Attaching to a parent appends this tuple to the parent's children, so child order is the
    // order in which tuples were created.
    if (parent != null) 
    {
      _parent = parent;
      _parent.AddChild(this);
    }
  }

  public Tuple(IDataReader reader) 
  { Initialize(reader, null); }

  public Tuple(IDataReader reader, Tuple parent) 
  { Initialize(reader, parent); }

  //////////////////////////////////////////////////////////////////////////////
  // Methods
  //////////////////////////////////////////////////////////////////////////////  
  protected void AddChild(Tuple child)
  {
    if (_children == null) _children = new ArrayList();
    _children.Add(child);
  }

  public Tuple GetChild(int index)
  {
    // Indexes at or past the end give null, which callers use as a stop signal; a negative index
    // is not checked here and makes ArrayList throw.
    if ((_children != null) && (index < _children.Count))
      return (Tuple)_children[index];
    return null;
  }

  public string GetString(int ordinal)
  {
    if (!IsNull(ordinal))
      return _data[ordinal].ToString();
    return null;
  }

  public int GetInt32(int ordinal)
  {
    try
    {
      // A null or DBNull field reads as -1, so a stored -1 cannot be told apart from an absent
      // value without calling IsNull.
      return IsNull(ordinal) ? -1 : Convert.ToInt32(_data[ordinal]);
    }

    catch (FormatException exc) 
    { 
      // A value that is not a number, such as the string abc, lands here, and the exception
      // records the row's fields 0 and 4, the ordinal, the value's type, the target type and the
      // value itself.
      Aladdin.Services.AladdinException exception = null;

      exception = new Aladdin.Services.AladdinException(
        "Преобразование значения к требуемому типу невозможно.", exc);   
      exception.AddParameter("Идентификатор", _data[0]);
      exception.AddParameter("Наименование",  _data[4]);
      exception.AddParameter("Индекс",         ordinal);
      exception.AddParameter("Тип значения",   _data[ordinal].GetType());
      exception.AddParameter("Целевой тип",    typeof(int));
      exception.AddParameter("Значение",       _data[ordinal]);
      throw exception;
    }

    catch (Exception exc)
    {
      // Other failures, such as an out-of-range ordinal or a value too large for int, are wrapped
      // with only the ordinal, since the field itself may not be readable.
      Aladdin.Services.AladdinException exception = null;

      exception = new Aladdin.Services.AladdinException(
        "Преобразование значения к требуемому типу невозможно.", exc);
      exception.AddParameter("Индекс", ordinal);
      throw exception;   
    } 
  }

  public bool GetBoolean(int ordinal)
  {
    try
    {
      // Parses the field's text as an integer and treats zero as false and any other number as
      // true: 0 gives false, while 5 and -1 give true. Text such as True is not an integer and
      // throws FormatException. There is no default for absent values: DBNull's empty text fails
      // to parse, and null fails in ToString.
      return int.Parse(_data[ordinal].ToString()) == 0 ? false : true; 
    }    

    catch (FormatException exc) 
    { 
      Aladdin.Services.AladdinException exception = null;

      exception = new Aladdin.Services.AladdinException(
        "Преобразование значения к требуемому типу невозможно.", exc);   
      exception.AddParameter("Идентификатор", _data[0]);
      exception.AddParameter("Наименование",  _data[4]);
      exception.AddParameter("Индекс",         ordinal);
      exception.AddParameter("Тип значения",   _data[ordinal].GetType());
      exception.AddParameter("Целевой тип",    typeof(bool));
      exception.AddParameter("Значение",       _data[ordinal]);
      throw exception;
    }

    catch (Exception exc)
    {
      Aladdin.Services.AladdinException exception = null;

      exception = new Aladdin.Services.AladdinException(
        "Преобразование значения к требуемому типу невозможно.", exc);
      exception.AddParameter("Индекс", ordinal);
      throw exception;
    } 
  }

  /// <summary>
  /// Treats both a plain null and DBNull.Value as missing.
  /// </summary>
  public bool IsNull(int ordinal)
  {
    return ((_data[ordinal] == null) || 
            (_data[ordinal] == DBNull.Value));
  }
}

}
