/*
 * Builds read-only lists of document-type metadata from a Tuple tree, and each list also maps
 * every item's SID to its position through a BoxedInt. Most collections take a running index by
 * reference: they read consecutive children that share one Relation value, then move the index
 * past them, so a caller building several of them from one Tuple must create them in data order.
 * The other collections take every child of their Tuple. Looking up a SID wraps any failure in an
 * AladdinException that carries the SID. StateActionCollection also keeps per-state and per-action
 * position lists, and a deferred request fills these after construction.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
    /// <summary>
    /// Holds a document type's actions in data order. The integer indexer reads the list directly;
    /// the string indexer goes through the SID map to get a position first.
    /// </summary>
    public class ActionCollection : ReadOnlyCollectionBase, IDisposable
    {
        /// <summary>
        /// Maps each SID to a BoxedInt holding that item's position in InnerList. ListDictionary
        /// searches a linked list, so lookup time grows with the number of items.
        /// </summary>
        private ListDictionary _sid2item;

        public Action this[int index]
        {
            // An out-of-range index throws ArgumentOutOfRangeException from the ArrayList
            // directly, without the AladdinException wrapping that the SID indexer adds.
            get { return (Action)(InnerList[index]); }
        }
        /// <summary>
        /// A null sid also ends up in the catch, because the ListDictionary indexer throws
        /// ArgumentNullException for a null key.
        /// </summary>
        public Action this[string sid]
        {
            get
            {
                // A missing SID gives a null cast to BoxedInt and a NullReferenceException, which
                // is rewrapped with the SID as a parameter.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    // The caught exception is passed on as the inner exception, so the real cause
                    // (a missing key, a null key or a bad position) stays visible.
                    AladdinException exp = new AladdinException("Метод документа не найден.", e);
                    // The SID is attached to the exception, so the report names the identifier
                    // that failed.
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Reads consecutive children from index while their Relation is "action", and leaves index
        /// at the first child it did not take, so the next collection resumes there. The order of
        /// these collections in the data therefore matters.
        /// </summary>
        internal ActionCollection(DocumentType type, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            // If the child at index is null or has another Relation, the loop body never runs: the
            // collection is empty and index is unchanged.
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "action"))
            {
                // InnerList.Add returns the position of the new item; the map keeps that position,
                // so a duplicate SID throws from ListDictionary.Add.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new Action(type, child))));
                // Index moves only after the item and its SID were added. If the Action
                // constructor or a duplicate SID throws, the caller's index still points at the
                // child that failed.
                index++;
                child = data.GetChild(index);
            }
        }

        /// <summary>
        /// All three CopyTo overloads pass straight to ArrayList.CopyTo, so the target must be a
        /// one-dimensional array with room for the items copied.
        /// </summary>
        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        /// <summary>
        /// Index is the source position in this list, start is the target position, and count is
        /// how many items to copy. For example, CopyTo(2, arr, 0, 3) copies items 2, 3 and 4 into
        /// arr[0], arr[1] and arr[2].
        /// </summary>
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Items are disposed before the list is cleared. A second Dispose call finds the list
            // and map empty and does nothing more.
            foreach (Action action in InnerList)
            {
                if (action != null)
                    action.Dispose();
            }
            // Once the map is cleared, a SID lookup gets null and throws the wrapped not-found
            // error; it cannot return a disposed item.
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the action-to-relation entries of one Action, in data order, with SID lookup like the
    /// other collections.
    /// </summary>
    public class ActionRelationCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public ActionRelation this[int index]
        {
            get { return (ActionRelation)(InnerList[index]); }
        }
        public ActionRelation this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Метод по связи документа не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Reads consecutive children whose Relation is "action2relation", starting at index, and
        /// leaves index at the first child it did not take. Each entry gets the owning action.
        /// </summary>
        internal ActionRelationCollection(Action action, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "action2relation"))
            {
                // ArrayList.Add returns the new item's position, which is boxed into the map. A
                // duplicate SID throws from ListDictionary.Add.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new ActionRelation(action, child))));
                // Index moves only after a successful add, so on failure it still points at the
                // failing child.
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Null entries are skipped. The map and list are cleared afterwards, so a second call
            // does nothing.
            foreach (ActionRelation actionRelation in InnerList)
            {
                if (actionRelation != null)
                    actionRelation.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the property entries of one ActionRelation, in data order, with SID lookup.
    /// </summary>
    public class ActionRelationPropertyCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public ActionRelationProperty this[int index]
        {
            get { return (ActionRelationProperty)(InnerList[index]); }
        }
        public ActionRelationProperty this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Поле метода по связи документа не найдено.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "action2relation2props" children from index and moves index past them.
        /// An empty run leaves index unchanged.
        /// </summary>
        internal ActionRelationPropertyCollection(ActionRelation actionRelation, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "action2relation2props"))
            {
                // The stored position is what InnerList.Add returns. A repeated SID makes
                // ListDictionary.Add throw and stops construction.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new ActionRelationProperty(actionRelation, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Each non-null entry is disposed, then the map and list are cleared.
            foreach (ActionRelationProperty actionRelationProperty in InnerList)
            {
                if (actionRelationProperty != null)
                    actionRelationProperty.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds a document type's aliases, in data order, with SID lookup.
    /// </summary>
    public class AliasesCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public Alias this[int index]
        {
            get { return (Alias)(InnerList[index]); }
        }
        public Alias this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Алиас документа не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "alias" children from index and leaves index at the first child of
        /// another relation, or where GetChild returns null.
        /// </summary>
        internal AliasesCollection(DocumentType type, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "alias"))
            {
                // Each alias gets the owning type. A duplicate SID throws from ListDictionary.Add
                // before index moves.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new Alias(type, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Unlike the other collections, the SID map is not cleared here.
            foreach (object item in InnerList)
            {
                // The as-cast gives null both for a null entry and for an item that does not
                // implement IDisposable, so both are skipped.
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            // After the list is cleared, the map still holds old positions. A SID lookup then
            // reaches the empty list, and the ArrayList range error is rethrown as the wrapped
            // not-found error.
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the binds of one Action, in data order, with SID lookup.
    /// </summary>
    public class BindCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public Bind this[int index]
        {
            get { return (Bind)(InnerList[index]); }
        }
        public Bind this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Связь методов не найдена.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "bind" children from index, gives each the owning action, and moves
        /// index past them.
        /// </summary>
        internal BindCollection(Action action, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "bind"))
            {
                // The position comes from InnerList.Add. A duplicate SID throws before index
                // moves.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new Bind(action, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null binds are disposed, then the map and list are cleared.
            foreach (Bind bind in InnerList)
            {
                if (bind != null)
                    bind.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Wraps a list position so it can sit in a non-generic map and be shared by the SID and name
    /// maps.
    /// </summary>
    class BoxedInt
    {
        /// <summary>
        /// BoxedInt is a reference type, so one instance stored in two maps is seen by both. Value
        /// has a public setter, so changing it would move both lookups at once.
        /// </summary>
        private int _value;

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Both constructors set the field through this one method.
        /// </summary>
        private void Initialize(int value)
        {
            _value = value;
        }

        /// <summary>
        /// The parameterless form stands for position 0, the first item.
        /// </summary>
        public BoxedInt()
        {
            Initialize(0);
        }
        public BoxedInt(int value)
        {
            Initialize(value);
        }
    }
    /// <summary>
    /// Holds the calculated properties of one Action, in data order, with SID lookup.
    /// </summary>
    public class CalculatedPropertyCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public CalculatedProperty this[int index]
        {
            get { return (CalculatedProperty)(InnerList[index]); }
        }
        public CalculatedProperty this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Вычисляемое поле метода не найдено.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "calcprop" children from index, gives each the owning action, and
        /// leaves index at the first child it did not take.
        /// </summary>
        internal CalculatedPropertyCollection(Action action, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "calcprop"))
            {
                // The stored position is what InnerList.Add returns; a repeated SID throws from
                // ListDictionary.Add.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new CalculatedProperty(action, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null entries are disposed, then the map and list are cleared.
            foreach (CalculatedProperty calcProp in InnerList)
            {
                if (calcProp != null)
                    calcProp.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the filter arguments of one Action, in data order, with SID lookup.
    /// </summary>
    public class FilterArgumentCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public FilterArgument this[int index]
        {
            get { return (FilterArgument)(InnerList[index]); }
        }
        public FilterArgument this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Параметр фильтра не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "filter2action" children from index and moves index past them.
        /// </summary>
        internal FilterArgumentCollection(Action action, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "filter2action"))
            {
                // A duplicate SID throws from ListDictionary.Add before index moves.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new FilterArgument(action, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Items are disposed with no null check, unlike the other collections.
            foreach (FilterArgument filter in InnerList)
            {
                filter.Dispose();
            }
            // Only the list is cleared. The SID map keeps its positions, so later lookups hit the
            // empty list and are rethrown as the wrapped not-found error.
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the number generators read from every child of one Tuple. Each generator can be looked
    /// up by SID through the indexer, or by name through IndexFromName.
    /// </summary>
    public class NumgenCollection : ReadOnlyCollectionBase, IDisposable
    {
        /// <summary>
        /// A Hashtable here, not a ListDictionary, so lookups do not walk the entries one by one.
        /// </summary>
        private Hashtable _sid2item;
        /// <summary>
        /// Maps each generator name to the same BoxedInt instance that the SID map holds for that
        /// generator.
        /// </summary>
        private Hashtable _name2index;

        public Numgen this[int index]
        {
            get { return (Numgen)(InnerList[index]); }
        }
        public Numgen this[string sid]
        {
            get
            {
                // A Hashtable indexer returns null for a missing key, so the cast value is null
                // and its Value access throws. A null key throws ArgumentNullException. Both end
                // up in the catch.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Генератор номеров не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes every child of data, with no check on Relation, unlike the collections read from a
        /// running index.
        /// </summary>
        internal NumgenCollection(Tuple data)
        {
            BoxedInt index = null;
            Numgen numgen = null;
            // Both tables are sized from the child count up front, since every child becomes one
            // entry in each.
            _sid2item = new Hashtable(data.ChildCount);
            _name2index = new Hashtable(data.ChildCount);
            for (int ind = 0; ind < data.ChildCount; ind++)
            {
                numgen = new Numgen(data.GetChild(ind));
                // The assignment inside the call keeps the new BoxedInt in index, so the name map
                // below stores that same instance.
                _sid2item.Add(numgen.SID, index = new BoxedInt(InnerList.Add(numgen)));
                // Both maps share one BoxedInt per item; a duplicate name throws just as a
                // duplicate SID does.
                _name2index.Add(numgen.Name, index);
            }
        }

        /// <summary>
        /// An unknown name gives a NullReferenceException, not the wrapped lookup error of the SID
        /// indexer.
        /// </summary>
        public int IndexFromName(string name)
        {
            // A null name throws ArgumentNullException from the Hashtable, also without wrapping.
            return ((BoxedInt)_name2index[name]).Value;
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Leaves the generators and maps untouched.
        /// </summary>
        public void Dispose()
        {
        }
    }
    /// <summary>
    /// Holds the arguments of one Pattern, taken from every child of data, with SID lookup.
    /// </summary>
    public class PatternArgumentCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public PatternArgument this[int index]
        {
            get { return (PatternArgument)(InnerList[index]); }
        }
        public PatternArgument this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Аргумент шаблона не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Unlike the running-index collections, this constructor is public and reads all children
        /// of data, with no Relation check and no index.
        /// </summary>
        public PatternArgumentCollection(Pattern pattern, Tuple data)
        {
            _sid2item = new ListDictionary();
            for (int ind = 0; ind < data.ChildCount; ind++)
            {
                // GetChild is called twice for each child: once for the SID key and once to build
                // the argument. A repeated SID throws from ListDictionary.Add and stops
                // construction.
                _sid2item.Add(data.GetChild(ind).SID, new BoxedInt(
                    InnerList.Add(new PatternArgument(pattern, data.GetChild(ind)))));
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null arguments are disposed, then the map and list are cleared.
            foreach (PatternArgument arg in InnerList)
            {
                if (arg != null)
                    arg.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the patterns read from every child of one Tuple. Each pattern can be looked up by SID
    /// through the indexer, or by name through IndexFromName; both maps share one BoxedInt per
    /// pattern.
    /// </summary>
    public class PatternCollection : ReadOnlyCollectionBase, IDisposable
    {
        private Hashtable _sid2item;
        private Hashtable _name2index;

        public Pattern this[int index]
        {
            get { return (Pattern)(InnerList[index]); }
        }
        public Pattern this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Шаблон не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Public constructor with no Relation check. Every child becomes a Pattern, and a
        /// duplicate SID or name throws from Hashtable.Add.
        /// </summary>
        public PatternCollection(Tuple data)
        {
            BoxedInt index = null;
            Pattern pattern = null;
            _sid2item = new Hashtable(data.ChildCount);
            _name2index = new Hashtable(data.ChildCount);
            for (int ind = 0; ind < data.ChildCount; ind++)
            {
                pattern = new Pattern(data.GetChild(ind));
                // The BoxedInt is kept in index so that the name map shares it.
                _sid2item.Add(pattern.SID, index = new BoxedInt(InnerList.Add(pattern)));
                _name2index.Add(pattern.Name, index);
            }
        }

        /// <summary>
        /// An unknown name yields a null cast value and a NullReferenceException, not the wrapped
        /// error; a null name throws ArgumentNullException from the Hashtable.
        /// </summary>
        public int IndexFromName(string name)
        {
            return ((BoxedInt)_name2index[name]).Value;
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Leaves the templates and maps untouched.
        /// </summary>
        public void Dispose()
        {
        }
    }
    /// <summary>
    /// Holds the products read from every child of one Tuple, with SID lookup.
    /// </summary>
    public class ProductCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public Product this[int index]
        {
            get { return (Product)(InnerList[index]); }
        }
        public Product this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Продукт не найден или не активирован.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Reads all children of data without a Relation check; a duplicate SID throws from
        /// ListDictionary.Add.
        /// </summary>
        internal ProductCollection(Tuple data)
        {
            _sid2item = new ListDictionary();
            for (int ind = 0; ind < data.ChildCount; ind++)
            {
                _sid2item.Add(data.GetChild(ind).SID, new BoxedInt(
                    InnerList.Add(new Product(data.GetChild(ind)))));
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null products are disposed, then the map and list are cleared.
            foreach (Product product in InnerList)
            {
                if (product != null)
                    product.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds a document type's properties and the sorted, distinct list of the table names they
    /// use.
    /// </summary>
    public class PropertyCollection : ReadOnlyCollectionBase, IDisposable
    {
        /// <summary>
        /// Sized from data.ChildCount, which counts every child of data, including those of other
        /// relations.
        /// </summary>
        private Hashtable _sid2item;
        /// <summary>
        /// Filled once at the end of the constructor, after sorting with the ArrayList default
        /// comparer.
        /// </summary>
        private string[] _tables;

        public string[] Tables
        {
            // Returns the stored array itself, so a caller that writes into it changes this
            // collection's table list.
            get { return _tables; }
        }
        public Property this[int index]
        {
            get { return (Property)(InnerList[index]); }
        }
        public Property this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Поле метода по связи документа не найдено.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// The SID map is built after the loop, so positions here are loop counters rather than Add
        /// results; both give the same numbers.
        /// </summary>
        internal PropertyCollection(DocumentType type, Tuple data, ref int index)
        {
            ArrayList tables = null;
            Tuple child = null;
            Property property = null;

            _sid2item = new Hashtable(data.ChildCount);
            tables = new ArrayList();

            child = data.GetChild(index);
            // Takes consecutive "prop" children from index, as the other running-index collections
            // do.
            while ((child != null) && (child.Relation == "prop"))
            {
                property = new Property(type, child);
                // Each table name is kept once, then sorted; properties in tables "B", "A", "B"
                // give Tables as "A", "B".
                if (!tables.Contains(property.TableName))
                    tables.Add(property.TableName);
                // The return value of Add is ignored. Since nothing else is added, the position
                // equals the loop counter used below.
                InnerList.Add(property);
                index++;
                child = data.GetChild(index);
            }
            // Because the map is built after the loop, a duplicate SID throws only after every
            // property was read and the caller's index has already moved past them all.
            for (int ind = 0; ind < InnerList.Count; ind++)
            {
                _sid2item.Add(((Property)InnerList[ind]).SID, new BoxedInt(ind));
            }
            // The array is sized from the distinct count; the sort runs before the copy, so
            // _tables comes out in sorted order.
            _tables = new string[tables.Count];
            tables.Sort();
            tables.CopyTo(_tables, 0);
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null properties are disposed, then the map and list are cleared.
            foreach (Property prop in InnerList)
            {
                if (prop != null)
                    prop.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds a document type's relations, in data order, with SID lookup and a lookup by property
    /// and class.
    /// </summary>
    public class RelationCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public Relation this[int index]
        {
            get { return (Relation)(InnerList[index]); }
        }
        public Relation this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Связь документов не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "relation" children from index, gives each the owning type, and moves
        /// index past them.
        /// </summary>
        internal RelationCollection(DocumentType type, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "relation"))
            {
                // A duplicate SID throws from ListDictionary.Add before index moves.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new Relation(type, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        /// <summary>
        /// Compares the property by reference and returns the list position of the first match, or
        /// -1 when none matches.
        /// </summary>
        public int GetOrdinal(Property prop, int classId)
        {
            Relation relation = null;
            for (int ind = 0; ind < InnerList.Count; ind++)
            {
                relation = (Relation)InnerList[ind];
                // Both the property and the class must match. For example, with two relations on
                // the same property with ClassID 3 and 5, GetOrdinal(prop, 5) returns the position
                // of the second one.
                if (relation.Property == prop && 
                    relation.ClassID == classId) return ind;
            }
            return -1;
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null relations are disposed, then the map and list are cleared.
            foreach (Relation rel in InnerList)
            {
                if (rel != null)
                    rel.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the sites read from every child of one Tuple, with SID lookup, and records which site
    /// is local.
    /// </summary>
    public class SiteCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;
        /// <summary>
        /// Holds the position of the local site, or -1 when there is none; only the constructor
        /// sets it.
        /// </summary>
        private int _localSite;

        /// <summary>
        /// Null when no site is local; with several local sites, the first in data order wins.
        /// </summary>
        public Site Local
        {
            get
            {
                // For example, sites whose local flags are false, true, true give _localSite 1, so
                // Local returns the second site.
                if (_localSite != -1)
                    return this[_localSite];
                return null;
            }
        }
        public Site this[int index]
        {
            get { return (Site)(InnerList[index]); }
        }
        public Site this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Площадка не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        internal SiteCollection(Tuple data)
        {
            Site site = null;
            // Holds the position returned by Add, for the local-site check below.
            int index = -1;
            _sid2item = new ListDictionary();
            _localSite = -1;
            for (int ind = 0; ind < data.ChildCount; ind++)
            {
                site = new Site(data.GetChild(ind));
                _sid2item.Add(site.SID, new BoxedInt(index = InnerList.Add(site)));
                // The test on -1 keeps the first local site found and ignores any later ones.
                if (site.IsLocal && (_localSite == -1)) _localSite = index;
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null sites are disposed, then the map and list are cleared; _localSite keeps its
            // value, so Local would then index an empty list.
            foreach (Site site in InnerList)
            {
                if (site != null)
                    site.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds the permits linking each state of a document type to each action. Permits can be
    /// looked up by SID, by Action or by State, and IsAvailable answers for one state and action
    /// pair.
    /// </summary>
    public class StateActionCollection : ReadOnlyCollectionBase, IDisposable
    {
        /// <summary>
        /// Maps each permit SID to its position in InnerList.
        /// </summary>
        private Hashtable _sid2item;
        /// <summary>
        /// Maps each State object of the type to an ArrayList of BoxedInt positions of its permits.
        /// </summary>
        private Hashtable _state2items;
        /// <summary>
        /// Maps each Action object of the type to an ArrayList of BoxedInt positions of its
        /// permits.
        /// </summary>
        private Hashtable _action2items;

        public StateAction this[int index]
        {
            get { return (StateAction)(InnerList[index]); }
        }
        public StateAction this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Допуск к методу не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }
        public StateAction[] this[Action action]
        {
            // Throws if the action was not in type.Actions at construction, and returns null, not
            // an empty array, when the action has no permits.
            get { return BuildAccessesList((BoxedInt[])((ArrayList)_action2items[action]).ToArray(typeof(BoxedInt))); }
        }
        /// <summary>
        /// Works like the Action indexer, with a State key. An unknown state throws
        /// NullReferenceException without wrapping, and a state with no permits gives null.
        /// </summary>
        public StateAction[] this[State state]
        {
            get { return BuildAccessesList((BoxedInt[])((ArrayList)_state2items[state]).ToArray(typeof(BoxedInt))); }
        }

        /// <summary>
        /// Every permit's State and Action must be a key added in Initialize, or the cast ArrayList
        /// is null and Add throws.
        /// </summary>
        private void DefferedInitialize()
        {
            StateAction access = null;
            for (int ind = 0; ind < InnerList.Count; ind++)
            {
                // Positions are added in list order, so each index list is ascending, and the two
                // indexers return permits in data order.
                access = (StateAction)InnerList[ind];
                ((ArrayList)_state2items[access.State]).Add(new BoxedInt(ind));
                ((ArrayList)_action2items[access.Action]).Add(new BoxedInt(ind));
            }
        }

        private void Initialize(DocumentType type, Tuple data, ref int index)
        {
            Tuple child = null;
            // Each table gets one empty list per action and per state of the type before any
            // permit is read, so every known key is present even if no permit uses it.
            _action2items = new Hashtable(type.Actions.Count);
            _state2items = new Hashtable(type.States.Count);
            // The SID map is sized to the full grid of actions by states.
            _sid2item = new Hashtable(type.Actions.Count*type.States.Count);
            // Capacity is the full actions-by-states grid, the most permits one type can hold; a
            // zero in either count gives capacity zero and the list still grows on Add.
            InnerList.Capacity = type.Actions.Count*type.States.Count;
            foreach (Action action in type.Actions)
            {
                // Hashtable.Add throws on a duplicate key, so the same Action object appearing
                // twice in type.Actions would stop construction here.
                _action2items.Add(action, new ArrayList());
            }
            foreach (State state in type.States)
            {
                _state2items.Add(state, new ArrayList());
            }
            child = data.GetChild(index);
            // Reads consecutive "state2action" children from index and moves index past them.
            while ((child != null) && (child.Relation == "state2action"))
            {
                // Each permit gets the owning type. A duplicate SID throws from Hashtable.Add
                // before index moves.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new StateAction(type, child))));
                index++;
                child = data.GetChild(index);
            }
            // Index lists are filled later, not here, because each permit's State and Action must
            // resolve first; until the deferred call runs, the Action and State indexers return
            // null and IsAvailable returns false.
            Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
        }

        /// <summary>
        /// The actions and states of the type must be built before this, because their counts size
        /// the tables and their items become the lookup keys.
        /// </summary>
        internal StateActionCollection(DocumentType type, Tuple data, ref int index)
        {
            // These three checks run before anything is read, so a failure leaves the caller's
            // index unchanged.
            if (type == null)
                throw new ArgumentNullException("DocumentType type", "Для инициализации коллекции допусков необходим тип документа.");
            if (type.Actions == null)
                throw new ArgumentNullException("type.Actions", "Перед инициализацией коллекции допусков необходимо инициализировать коллекцию методов.");
            if (type.States == null)
                throw new ArgumentNullException("type.States", "Перед инициализацией коллекции допусков необходимо инициализировать коллекцию состояний.");

            // Initialize reads the permits now and schedules the filling of the index lists for
            // later.
            Initialize(type, data, ref index);
        }

        /// <summary>
        /// An empty index list yields null rather than a zero-length array; callers must check for
        /// null.
        /// </summary>
        private StateAction[] BuildAccessesList(BoxedInt[] indicies)
        {
            StateAction[] accesses = null;
            if (indicies.Length > 0)
            {
                accesses = new StateAction[indicies.Length];
                for (int ind = 0; ind < indicies.Length; ind++)
                {
                    // Each BoxedInt is resolved through the integer indexer. For example,
                    // positions 0 and 4 give the permits at list positions 0 and 4, in that order.
                    accesses[ind] = this[indicies[ind].Value];
                }
            }
            return accesses;
        }
        /// <summary>
        /// The first permit for the state whose action has the same SID decides; a state with no
        /// matching permit counts as not available. Throws if the state was never a key.
        /// </summary>
        public bool IsAvailable(State state, Action action)
        {
            StateAction access = null;
            ArrayList indicies = null;

            indicies = (ArrayList)_state2items[state];
            foreach (BoxedInt num in indicies)
            {
                access = this[num.Value];
                // Actions are compared by SID rather than by object, so any Action with the same
                // SID matches, not only the instance used as a key.
                if (access.Action.SID == action.SID)
                    return access.Available;
            }
            return false;
        }
        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null permits are disposed first, then the index tables and the list are cleared.
            foreach (StateAction access in InnerList)
            {
                if (access != null)
                    access.Dispose();
            }
            // The SID map is not cleared here.
            if (_action2items != null) _action2items.Clear();
            if (_state2items != null) _state2items.Clear();
            // Clearing the list after the tables means a State or Action lookup now finds no key
            // and throws, rather than returning disposed permits.
            InnerList.Clear();
        }
    }
    /// <summary>
    /// Holds a document type's states, in data order, with SID lookup. StateActionCollection uses
    /// these states as its keys.
    /// </summary>
    public class StateCollection : ReadOnlyCollectionBase, IDisposable
    {
        private ListDictionary _sid2item;

        public State this[int index]
        {
            get { return (State)(InnerList[index]); }
        }
        public State this[string sid]
        {
            get
            {
                // A missing or null SID ends up in the catch and is rethrown wrapped, with the SID
                // attached.
                try { return this[((BoxedInt)_sid2item[sid]).Value]; }
                catch (Exception e)
                {
                    AladdinException exp = new AladdinException("Статус документа не найден.", e);
                    exp.AddParameter("Идентификатор", sid);
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Takes consecutive "state" children from index, gives each the owning type, and leaves
        /// index at the first child it did not take.
        /// </summary>
        internal StateCollection(DocumentType type, Tuple data, ref int index)
        {
            Tuple child = null;
            _sid2item = new ListDictionary();
            child = data.GetChild(index);
            while ((child != null) && (child.Relation == "state"))
            {
                // The position comes from InnerList.Add. A duplicate SID throws from
                // ListDictionary.Add before index moves.
                _sid2item.Add(child.SID, new BoxedInt(InnerList.Add(new State(type, child))));
                index++;
                child = data.GetChild(index);
            }
        }

        public virtual void CopyTo(Array array)
        {
            InnerList.CopyTo(array);
        }
        public virtual void CopyTo(int index, Array array, int start, int count)
        {
            InnerList.CopyTo(index, array, start, count);
        }
        public virtual void CopyTo(Array array, int start)
        {
            InnerList.CopyTo(array, start);
        }
        /// <summary>
        /// Освобождает неуправляемые ресурсы и очищает внутренние объекты.
        /// </summary>
        public void Dispose()
        {
            // Non-null states are disposed, then the map and list are cleared.
            foreach (State state in InnerList)
            {
                if (state != null)
                    state.Dispose();
            }
            if (_sid2item != null) _sid2item.Clear();
            InnerList.Clear();
        }
    }
}
