/*
 * Builds an export node for one kernel metadata document. The constructor reads the code of the
 * document's own type, casts the document to the matching kernel class and passes it to one
 * Initialize overload; any failure, including an unsupported code, comes back as an
 * AladdinException that carries the parent node and the document. Each overload loads the system
 * description of its document type and fills the identity fields: id, code, name, parent, state
 * and type. It then walks that description's property list and packs one DbValueData per
 * recognised property code into m_values, in the order the description lists them. The Validate
 * and GetId helpers turn -1, empty strings, booleans and missing references into the values
 * written there. After construction the node is read-only through its overridden properties,
 * except Processing, which callers assign.
 */
using System;
using System.Text;
using Aladdin.Kernel;
using Aladdin.Kernel.Reflection;
using Aladdin.Services;
using Aladdin.Utils.Docman2;
using Action = Aladdin.Kernel.Reflection.Action;
using Doc = Aladdin.Kernel.Document;

namespace Docman2.Data
{
  /// <summary>
  /// Сохранение документов в КЗ.
  /// </summary>
  internal class KrnDataNode: DataNode
  {
    // имя документа
    private string m_name;
    // статус документа
    private string m_state;
    // комментарии к документу
    private string m_remark;
    // идентификатор объекта
    private string m_id;
    // код объекта
    private string m_code;
    // родительский объект
    private DataNode m_parent;
    // тип документа
    private string m_type;
    // название типа
    private string m_typeName;
    // обработка объекта
    private WriterBehavior m_processing;
    // является документом?
    private bool m_isItem;
    // значения свойств
    private ValueData[] m_values;
    // прикрепленные данные (БЛОБ)
    private ExternalData m_tag;

    /// <summary>
    /// Имя отображения документа.
    /// </summary>
    public override string DisplayName
    {
      // Returns the same field as Name, so the display name and the full name of this node never
      // differ. For methods that is the name with the procedure appended; for link-like documents
      // it is a fixed prefix plus the SID.
      get
      {
        return m_name;
      }
    }

    /// <summary>
    /// Полное имя документа.
    /// </summary>
    public override string Name
    {
      // Set once by whichever Initialize overload matched the document type; nothing later in the
      // class changes it.
      get
      {
        return m_name;
      }
    }

    /// <summary>
    /// (Возвращает значение: <see langword="true"/>) - Если данный экземпляр
    /// класса  представляет документ;
    /// (Возвращает значение: <see langword="false"/>) - Если данный экземпляр
    /// класса не может представлять документ.
    /// </summary>
    public override bool IsItem
    {
      // True only for aliases: the constructor clears the flag first, and the Alias overload is
      // the only one that sets it.
      get
      {
        return m_isItem;
      }
    }

    /// <summary>
    /// Комментарии документа.
    /// </summary>
    public override string Remark
    {
      // Always the empty string, because every Initialize overload assigns string.Empty and
      // nothing else writes it.
      get
      {
        return m_remark;
      }
    }

    /// <summary>
    /// Статус документа.
    /// </summary>
    public override string State
    {
      // The SID of the first state of the loaded type description, except for number generators,
      // which take the SID of the generator's own DocState.
      get
      {
        return m_state;
      }
    }

    /// <summary>
    /// Идентификатор документа в базе данных.
    /// </summary>
    public override string Id
    {
      // The document's own SID. This is not the Id member that GetId reads from referenced
      // documents.
      get
      {
        return m_id;
      }
    }

    /// <summary>
    /// Код документа.
    /// </summary>
    public override string Code
    {
      // Built by DataHelper.CreateCode from the same type key string used for the description
      // lookup, together with the document's SID.
      get
      {
        return m_code;
      }
    }

    /// <summary>
    /// Родительский документ.
    /// </summary>
    public override DataNode Parent
    {
      // The node passed to the constructor, stored as given and never replaced.
      get
      {
        return m_parent;
      }
    }

    /// <summary>
    /// Полное имя типа документа.
    /// </summary>
    public override string Type
    {
      // The code of the loaded type description and the code of its product, joined by " : ".
      get
      {
        return m_type;
      }
    }

    /// <summary>
    /// Наименование типа документа.
    /// </summary>
    public override string TypeName
    {
      // Holds document.TypeOf.Name. The constructor overwrites the name from the loaded
      // description that each Initialize overload stored first.
      get
      {
        return m_typeName;
      }
    }

    /// <summary>
    /// Объект, производящий обработку данных документа.
    /// </summary>
    public override WriterBehavior Processing
    {
      // Null until a caller assigns it; no code in this class sets or reads it otherwise.
      get
      {
        return m_processing;
      }
      set
      {
        m_processing = value;
      }
    }

    /// <summary>
    /// Значения свойств.
    /// </summary>
    public override ValueData[] Values
    {
      // A packed array whose length is fixed per document type. Slots after the last recognised
      // property stay null; for number generators at least ten of the thirteen slots always do.
      get
      {
        return m_values;
      }
    }
  
    /// <summary>
    /// Объект, предназначенный для хранения прикрепленных данных.
    /// </summary>
    public override ExternalData Tag
    {
      // Non-null only for methods and patterns; every other overload leaves it unset.
      get
      {
        return m_tag;
      }
    }

    #region  Конструкторы.

    /// <summary>
    /// Преобразование документа в данные для экспорта.
    /// </summary>
    /// <param name="document"></param>
    /// <param name="parent"></param>
    /// <param name="log"></param>
    public KrnDataNode(IDocumentInfo document, DataNode parent, StringBuilder log)
    {
      // Every path starts as a non-item; only the Alias overload turns the flag on later.
      m_isItem = false;
      // Reading TypeOf, the casts and the Initialize call all sit inside the try. Any failure,
      // including a missing type or a cast that does not fit, therefore reaches the wrapper below
      // with the parent and the document attached.
      try
      {
        // The dispatch key is the code of the document's own type, and each case casts to the
        // kernel class for that code. A document whose runtime class does not match throws an
        // InvalidCastException, which is wrapped below. Only methods receive the log, because only
        // their overload reads DataWindow sources whose failure is recorded instead of thrown.
        switch (document.TypeOf.Code)
        {
          case "ACTIONS":
            Initialize((Action) document, parent, log);
            break;
          case "ACTION2RELATION":
            Initialize((ActionRelation) document, parent);
            break;
          case "ACTION2RELATION2PROPS":
            Initialize((ActionRelationProperty) document, parent);
            break;
          case "ALIASES":
            Initialize((Alias) document, parent);
            break;
          case "BINDS":
            Initialize((Bind) document, parent);
            break;
          case "CALCPROP":
            Initialize((CalculatedProperty) document, parent);
            break;
          case "TYPES":
            Initialize((DocumentType) document, parent);
            break;
          case "FILTER2ACTION":
            Initialize((FilterArgument) document, parent);
            break;
          case "NUMGEN":
            Initialize((Numgen) document, parent);
            break;
          case "PATTERN":
            Initialize((Pattern) document, parent);
            break;
          case "PATTERN_ARGS":
            Initialize((PatternArgument) document, parent);
            break;
          case "ALADDIN_PRODUCT":
            Initialize((Product) document, parent);
            break;
          case "PROPS":
            Initialize((Property) document, parent);
            break;
          case "RELATION":
            Initialize((Relation) document, parent);
            break;
          case "SITE":
            Initialize((Site) document, parent);
            break;
          case "STATES":
            Initialize((State) document, parent);
            break;
          case "STATE2ACTION":
            Initialize((StateAction) document, parent);
            break;
          case "STATENAME":
            Initialize((StateName) document, parent);
            break;
          case "STATE2PROP":
            Initialize((StateProperty) document, parent);
            break;
          default:
            // Unknown codes are rejected here and then wrapped by the catch, so callers always see
            // the outer message with this one as the inner reason.
            throw new AladdinException("Данный тип документов не поддерживается.");
        }
        // Runs only after an Initialize call returns normally. It replaces the description name
        // stored there, so TypeName reflects document.TypeOf rather than the loaded system type.
        m_typeName = document.TypeOf.Name;
      }
      catch (Exception e)
      {
        // The inner error from an Initialize overload is already an AladdinException with a
        // type-specific message. The chain therefore reads: general load failure, then
        // type-specific failure, then the original cause.
        AladdinException ae = new AladdinException("Документ из БД не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", document);
        throw ae;
      }
    }

    #endregion

    #region  Инициализация.

    /// <summary>
    /// Fills the node for a method document. Besides the common identity fields, it reads the
    /// DataWindow source through ORCA when the method names one, and logs rather than throws if
    /// that read fails. It attaches the segments and the DataWindow data as the tag, then packs up
    /// to 21 values, one per recognised property code.
    /// </summary>
    private void Initialize(Action doc, DataNode parent, StringBuilder log)
    {
      DocumentType type = null;
      // index counts the filled slots in m_values and falls behind i whenever a property code is
      // not recognised.
      int index = 0;
      try
      {
        // Loads the system description of the method type. Its Properties list decides which
        // values are written and in what order, and its States supply the exported state.
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "ACTIONS : ALD_SQL"));
        m_id = doc.SID;
        // The same key string as the lookup above is combined with the SID, so codes of all method
        // nodes share one prefix pattern.
        m_code = DataHelper.CreateCode("ACTIONS : ALD_SQL", doc.SID);
        // Example: Name "Orders" with ProcedureName "sp_orders" gives "Orders (dbo.sp_orders)"; a
        // null procedure name leaves an empty slot between "dbo." and ")".
        m_name = doc.Name + " (dbo." + doc.ProcedureName + ")";
        m_parent = parent;
        m_remark = string.Empty;
        // Relies on the description having at least one state; the first one is exported as the
        // node's state.
        m_state = type.States[0].SID;
        // Example: a description with code ACTIONS in a product with code ALD_SQL yields "ACTIONS
        // : ALD_SQL", the same shape as the lookup keys.
        m_type = type.Code + " : " + type.Product.Code;
        // Provisional value; the constructor replaces it with document.TypeOf.Name after this
        // method returns.
        m_typeName = type.Name;

        string dwname = doc.DatawindowName;
        // library is passed by ref below, so the ORCA call may replace it. The possibly replaced
        // value is the one that goes into the tag and into the log entry.
        string library = doc.Library;
        string text = null;
        string comment = null;
        // Both null and empty mean the method has no DataWindow; in that case ORCA is not called
        // and text and comment stay null.
        if (dwname != null && dwname != string.Empty)
        {
          try
          {
            ORCA.LoadEntry(ref library, dwname, out text, out comment);
          }
          catch (Exception e)
          {
            // A DataWindow that cannot be read is only recorded in the shared log. One broken
            // source does not stop the export of the method, and the tag is still built below.
            DataHelper.LogDWError(log, library, dwname, e);
          }
        }
        // The ExternalData arguments take comment before text. Segments are loaded by the method's
        // SID whether or not a DataWindow was read.
        m_tag = new ExternalData(Segments.Load(doc.SID), library, dwname, comment, text);
        // 21 is exactly the number of codes handled below. Every slot is used only when each of
        // them occurs once in the description; a code that repeats pushes index past the end and
        // fails through the catch.
        m_values = new ValueData[21];
        // i walks the description, while index advances only on a match because the default branch
        // decrements it to cancel the loop's increment. Example: codes ACTION_CODE, an unlisted
        // code, PROC_NAME fill slots 0 and 1; at the unlisted code, index goes 1 → 0 → 1.
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION_CODE":
              // Code and name are written as they are, so an empty string stays empty instead of
              // becoming null as in the fields passed through Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            case "ACTION_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "CLASS_ID":
              // Scalar settings pass through Validate: the int overload maps -1 to null, the bool
              // overload gives 1 or 0, and the string overload maps empty to null.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ClassID));
              break;
            case "DW_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.DatawindowName));
              break;
            case "EXTERNAL_ADD_NAME":
              // EXTERNAL_ADD_NAME, EXTERNAL_NAME and NACTION_ID are always exported as
              // DBNull.Value, whatever the method holds.
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "EXTERNAL_NAME":
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "FACTION_ID":
              // References go through GetId, so a missing filter method, pattern, target state,
              // type or visual method exports as null instead of throwing.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.FilterAction));
              break;
            case "HEIGHT":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Height));
              break;
            case "IS_TAB":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.IsTab));
              break;
            case "ISVISIBLE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.MenuVisible));
              break;
            case "NACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "PAT_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.BasePattern));
              break;
            case "PROC_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ProcedureName));
              break;
            case "STATE_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.TargetState));
              break;
            case "TYPE_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Type));
              break;
            case "UO_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.UserobjectName));
              break;
            case "USER_DEFINE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.IsUserDefined));
              break;
            case "VACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.VisualAction));
              break;
            case "WIDTH":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Width));
              break;
            case "X":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.X));
              break;
            case "Y":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Y));
              break;
            default:
              // Unrecognised codes leave no gap: index is stepped back so the next match reuses
              // this slot.
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        // Attaches the method document and its parent; the constructor then wraps this exception
        // again.
        AladdinException ae = new AladdinException("Метод не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a link between a method and a relation. It has no item flag, no tag and a
    /// generated name, and it recognises five codes that exactly fill the five slots.
    /// </summary>
    private void Initialize(ActionRelation doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "ACTION2RELATION : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("ACTION2RELATION : ALD_SQL", doc.SID);
        // Example: SID "17" gives the fixed prefix followed by "17"; the node has no name of its
        // own.
        m_name = "Связь методов для запросов - " + doc.SID;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        // Five slots for the five codes below; a description that lists one of them twice
        // overflows and is reported through the catch.
        m_values = new ValueData[5];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Action));
              break;
            case "PARENT_ID":
              // PARENT_ID and REL_TYPE are always exported as the integer 0, never read from the
              // document.
              m_values[index] = new DbValueData(type.Properties[i], 0);
              break;
            case "REL_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Relation));
              break;
            case "REL_TYPE":
              m_values[index] = new DbValueData(type.Properties[i], 0);
              break;
            case "WHERE_SYNTAX":
              // An empty WHERE text is exported as null, and a null one stays null, so both look
              // the same in the export.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.WhereSyntax));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Метод по связи докумена не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a field of a method-relation link. It writes four values: the owning link
    /// and the property as ids, and the field alias and order through Validate.
    /// </summary>
    private void Initialize(ActionRelationProperty doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "ACTION2RELATION2PROPS : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("ACTION2RELATION2PROPS : ALD_SQL", doc.SID);
        // Named from a fixed prefix and the SID, like the other link-like documents.
        m_name = "Поле по связи методов для запросов - " + doc.SID;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[4];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION2REL_ID":
              // The owning method-relation link is exported by its database id, or null when the
              // field has none.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.ActionRelation));
              break;
            case "FIELD_AS_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.FieldAlias));
              break;
            case "PROP_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Property));
              break;
            case "PROP_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.OrderIndex));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException(" не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }
    
    /// <summary>
    /// Fills the node for an alias. This is the only overload that marks the node as an item; nine
    /// codes fill nine slots.
    /// </summary>
    private void Initialize(Alias doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "ALIASES : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("ALIASES : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        // Set only here; every other document type is exported as a non-item.
        m_isItem = true;
        m_values = new ValueData[9];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ALIAS_COMMENT":
              // Comment, formula, SQL type and the numeric size settings pass through Validate, so
              // empty text and -1 sizes become null.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Remark));
              break;
            case "ALIAS_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Formula));
              break;
            case "ALIAS_NAME":
              // ALIAS_NAME is the raw doc.Name, so an empty name stays empty, while the comment
              // and formula above map empty to null.
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "ALIAS_ORDER_NO":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.OrderIndex));
              break;
            case "ALIAS_TYPE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.SqlType));
              break;
            case "ALIAS_TYPE_LENGTH":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Length));
              break;
            case "ALIAS_TYPE_PRECISION":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Precision));
              break;
            case "ALIAS_TYPE_SCALE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Scale));
              break;
            case "DOC_TYPE_ID":
              // The owning document type is exported by id; a missing type gives null.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Type));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Алиас не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a link between a source method and a target method. The two methods go
    /// through GetId, the code is written raw, and the order, class and SID alias go through
    /// Validate.
    /// </summary>
    private void Initialize(Bind doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "BINDS : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("BINDS : ALD_SQL", doc.SID);
        // Example: SID "5" gives the fixed prefix followed by "5".
        m_name = "Связь методов - " + doc.SID;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[6];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "BIND_CODE":
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            case "BIND_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.OrderIndex));
              break;
            case "CLASS_ID":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ClassID));
              break;
            case "S_ACTION_ID":
              // Source and target are both method references; either one missing exports as null
              // rather than failing.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Source));
              break;
            case "SID_ASNAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.SidAsName));
              break;
            case "T_ACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Target));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Связь методов не загружена.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a calculated field of a method; eleven codes fill eleven slots.
    /// </summary>
    private void Initialize(CalculatedProperty doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "CALCPROP : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("CALCPROP : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[11];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION_ID":
              // The owning method is exported by id, null when the field has none.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Action));
              break;
            case "CALC_CLASS_ID":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ClassID));
              break;
            case "CALC_COMMENT":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Remark));
              break;
            case "CALC_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Expression));
              break;
            case "CALC_LENGTH":
              // Length and data type bypass Validate, so whatever they hold, including -1 or an
              // empty value, is written unchanged; precision and scale below do go through
              // Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.Length);
              break;
            case "CALC_NAME":
              // CALC_NAME goes through Validate, while the node name above uses the raw doc.Name;
              // an empty name is therefore null in the values but empty in Name.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Name));
              break;
            case "CALC_PREC":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Precision));
              break;
            case "CALC_SCALE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Scale));
              break;
            case "CALC_TYPE":
              m_values[index] = new DbValueData(type.Properties[i], doc.DataType);
              break;
            case "PROP_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.OrderIndex));
              break;
            case "CALC_CODE":
              // The code is written raw, so an empty code is not turned into null.
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Вычисляемое поле метода не загружено.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a document type. The description it loads is the description of types
    /// itself, so the same key appears as both lookup arguments and as the code prefix.
    /// </summary>
    private void Initialize(DocumentType doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "TYPES : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("TYPES : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[12];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "CHDATE":
              // CHDATE, NAME_PARM, PARTNER_PARM and PARTNER_PARM_FORMULA are always DBNull.Value,
              // and the two IS_*_PARM_FORM flags below are always 0. The name and remark formulas
              // are the only formulas taken from the type itself.
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "CLASS_ID":
              // CLASS_ID is written without Validate here, so a -1 or empty value is not mapped to
              // null.
              m_values[index] = new DbValueData(type.Properties[i], doc.ClassID);
              break;
            case "IS_NAME_PARM_FORM":
              m_values[index] = new DbValueData(type.Properties[i], 0);
              break;
            case "IS_PARTNER_PARM_FORM":
              m_values[index] = new DbValueData(type.Properties[i], 0);
              break;
            case "NAME_PARM":
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "NAME_PARM_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.NameFormula));
              break;
            case "PARTNER_PARM":
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "PARTNER_PARM_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "PRODUCT_ID":
              // The owning product is exported by id; a type without a product exports null.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Product));
              break;
            case "REMARK_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.RemarkFormula));
              break;
            case "TYPE_CODE":
              // The type code is raw and the type name validated, so an empty name becomes null
              // but an empty code stays empty.
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            case "TYPE_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Name));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Тип документа не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a filter field of a method; thirteen codes fill thirteen slots.
    /// </summary>
    private void Initialize(FilterArgument doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "FILTER2ACTION : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("FILTER2ACTION : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[13];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Action));
              break;
            case "ARG_FIELD_CODE":
              // Field code, length, field type and filter code are written unchanged. The
              // formulas, label, precision, scale, filter type and init order pass through
              // Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.FieldCode);
              break;
            case "ARG_FIELD_LENGTH":
              m_values[index] = new DbValueData(type.Properties[i], doc.Length);
              break;
            case "ARG_FIELD_PREC":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Precision));
              break;
            case "ARG_FIELD_SCALE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Scale));
              break;
            case "ARG_FIELD_TYPE":
              m_values[index] = new DbValueData(type.Properties[i], doc.FieldType);
              break;
            case "FILTER_CODE":
              m_values[index] = new DbValueData(type.Properties[i], doc.FilterCode);
              break;
            case "FILTER_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Formula));
              break;
            case "FILTER_FORMULA_END":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.FormulaEnd));
              break;
            case "FILTER_LABEL":
              // The label column takes doc.Name, which is also the node name, but here an empty
              // name becomes null.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Name));
              break;
            case "FILTER_TYPE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.FilterType));
              break;
            case "INIT_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.InitializationOrder));
              break;
            case "PROP_ID":
              // The filtered property is exported by id, or null when the field is not bound to
              // one.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Property));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Поле фильтра не загружено.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a number generator. Its state comes from the generator's own DocState
    /// rather than the type description. Only three codes are recognised while the array has
    /// thirteen slots, so at least ten slots stay null.
    /// </summary>
    private void Initialize(Numgen doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "NUMGEN : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("NUMGEN : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        // Requires DocState to be set; a null state throws here and is wrapped below like any
        // other failure.
        m_state = doc.DocState.SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[13];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "GENERATOR_CODE":
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            case "GENERATOR_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "GENERATOR_VALUE":
              // The generator's current value is exported as held by the document, without
              // Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.Value);
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Генератор номеров не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a pattern. It attaches the pattern's segments as the tag with no library,
    /// DataWindow, comment or text, because no ORCA lookup is made for patterns.
    /// </summary>
    private void Initialize(Pattern doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "PATTERN : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("PATTERN : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        // Segments are loaded by the pattern's SID, as for methods; the four remaining tag fields
        // are always null.
        m_tag = new ExternalData(Segments.Load(doc.SID), null, null, null, null);
        m_values = new ValueData[6];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ARG_LABELS_STR":
              // Both argument strings are always DBNull.Value, independent of the pattern.
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "ARG_STR":
              m_values[index] = new DbValueData(type.Properties[i], DBNull.Value);
              break;
            case "CLASS_ID":
              // The class comes from doc.Class through Validate, so an empty value exports as
              // null.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Class));
              break;
            case "PAT_COMMENT":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Remark));
              break;
            case "PAT_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "PRODUCT_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Product));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Шаблон не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for one argument of a pattern; the node name is the argument's label, not its
    /// name.
    /// </summary>
    private void Initialize(PatternArgument doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "PATTERN_ARGS : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("PATTERN_ARGS : ALD_SQL", doc.SID);
        m_name = doc.Label;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[10];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ARG_COMMENT":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Remark));
              break;
            case "ARG_ID":
              // ARG_ID carries the argument's order index, written without Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.OrderIndex);
              break;
            case "ARG_LABEL":
              m_values[index] = new DbValueData(type.Properties[i], doc.Label);
              break;
            case "ARG_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "CHOOSE_ACTION_CODE":
              // The null check keeps a missing choose-list method from throwing. When the method
              // is present, its code goes through Validate, so an empty code also becomes null.
              m_values[index] = new DbValueData(type.Properties[i],
                doc.ActionChooseList == null ? null : Validate(doc.ActionChooseList.Code));
              break;
            case "CHOOSE_FIELD_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ChooseFieldName));
              break;
            case "CHOOSE_TYPE_ID":
              // The chosen document type and the owning pattern are exported by id, null when
              // absent.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.ChooseType));
              break;
            case "DEFAULT_VALUE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.DefaultValue));
              break;
            case "IS_NEEDED":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.IsRequired));
              break;
            case "PAT_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Pattern));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Аргумент шаблона не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a product: code, name and actual flag in three slots. Code and name go
    /// through Validate here, so empty values become null.
    /// </summary>
    private void Initialize(Product doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "ALADDIN_PRODUCT : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("ALADDIN_PRODUCT : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[3];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "IS_ACTUAL":
              // The actual flag is exported through Validate, which for a bool gives 1 or 0.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.IsActual));
              break;
            case "PRODUCT_CODE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Code));
              break;
            case "PRODUCT_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Name));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Продукт не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }
    
    /// <summary>
    /// Fills the node for a document property. This is the widest record in the class, with 26
    /// recognised codes and 26 slots.
    /// </summary>
    private void Initialize(Property doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "PROPS : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("PROPS : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[26];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "DEFAULT_GEN_ID":
              // The default number generator is exported by id, null when none is set.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.NumberGenerator));
              break;
            case "DISP_FIELD_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.DisplayFieldName));
              break;
            case "FIELD_AS_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.FieldAsName));
              break;
            case "FIELD_LENGTH":
              // Field length, field type, page number, field name, table name, name and code are
              // written raw; the other scalar settings pass through Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.FieldLength);
              break;
            case "FIELD_PREC":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.FieldPrecision));
              break;
            case "FIELD_TYPE":
              m_values[index] = new DbValueData(type.Properties[i], doc.FieldType);
              break;
            case "IMPORT_FIELD_NAME":
              // The three IMPORT_ columns always receive a plain null, whereas the constant empty
              // columns elsewhere in this class use DBNull.Value.
              m_values[index] = new DbValueData(type.Properties[i], null);
              break;
            case "IMPORT_TYPE_ID":
              m_values[index] = new DbValueData(type.Properties[i], null);
              break;
            case "IMPORT_WHERE":
              m_values[index] = new DbValueData(type.Properties[i], null);
              break;
            case "INIT_CLASS_ID":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.InitClassID));
              break;
            case "INIT_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.InitOrder));
              break;
            case "INITIAL_FORMULA":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.InitialFormula));
              break;
            case "IS_UNIQUE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.IsUnique));
              break;
            case "PAGE_NO":
              m_values[index] = new DbValueData(type.Properties[i], doc.PageNumber);
              break;
            case "REF_FIELD_AS_NAME":
              // The reference table, field, alias and WHERE text map empty strings to null, so a
              // property without a reference exports nulls in all four.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ReferenceFieldAsName));
              break;
            case "REF_FIELD_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ReferenceFieldName));
              break;
            case "REF_TABLE_NAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ReferenceTableName));
              break;
            case "REF_WHERE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.ReferenceWhereSyntax));
              break;
            case "UNIQUE_INDEX_NO":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.UniqueIndexNumber));
              break;
            case "FIELD_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.FieldName);
              break;
            case "PROP_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "PROP_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.OrderIndex));
              break;
            case "TABLE_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.TableName);
              break;
            case "TYPE_ID":
              // The owning document type is exported by id; a missing type gives null.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Type));
              break;
            case "FIELD_SCALE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.FieldScale));
              break;
            case "PROP_CODE":
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Свойство документа не загружено.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }
    
    /// <summary>
    /// Fills the node for a relation between a source and a target document type, with its method
    /// and property as ids; eight codes fill eight slots.
    /// </summary>
    private void Initialize(Relation doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "RELATION : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("RELATION : ALD_SQL", doc.SID);
        // Example: SID "9" gives the fixed prefix followed by "9".
        m_name = "Связь типов - " + doc.SID;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[8];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Action));
              break;
            case "CLASS_ID":
              // CLASS_ID is written raw, unlike SID_ASNAME and REL_ORDER, which pass through
              // Validate.
              m_values[index] = new DbValueData(type.Properties[i], doc.ClassID);
              break;
            case "PROP_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Property));
              break;
            case "REL_ORDER":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.OrderIndex));
              break;
            case "S_TYPE_ID":
              // Source and target types are exported by id, null when either reference is absent.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Source));
              break;
            case "SID_ASNAME":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.SIDAsName));
              break;
            case "T_TYPE_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Target));
              break;
            case "REL_CODE":
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Связь типов документов не загружена.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a site: its name raw and the local flag through Validate, in two slots.
    /// </summary>
    private void Initialize(Site doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "SITE : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("SITE : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[2];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "IS_LOCAL":
              // The local flag is exported through Validate, which for a bool gives 1 or 0.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.IsLocal));
              break;
            case "SITE_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Площадка не загружена.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }
    
    /// <summary>
    /// Fills the node for one state of a document type; five codes fill five slots.
    /// </summary>
    private void Initialize(State doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "STATES : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("STATES : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[5];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "CLASS_ID":
              m_values[index] = new DbValueData(type.Properties[i], doc.ClassID);
              break;
            case "STATE_CODE":
              m_values[index] = new DbValueData(type.Properties[i], doc.Code);
              break;
            case "STATE_ID":
              // STATE_ID is the id of the state's name document. The state itself is identified by
              // its SID in m_id.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.StateName));
              break;
            case "STATE_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            case "TYPE_ID":
              // The owning document type is exported by id, null when absent.
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Type));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Статус типа документа не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }
    
    /// <summary>
    /// Fills the node for a method permission in a state: the method and state as ids, plus the
    /// availability flag.
    /// </summary>
    private void Initialize(StateAction doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "STATE2ACTION : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("STATE2ACTION : ALD_SQL", doc.SID);
        // Named from a fixed prefix and the SID, since the permission has no name of its own.
        m_name = "Допуск к методу - " + doc.SID;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[3];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "ACTION_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Action));
              break;
            case "IS_AVAILABLE":
              // Availability goes through Validate, which for a bool gives 1 or 0.
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Available));
              break;
            case "STATE_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.State));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Допуск к методу не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }
    
    /// <summary>
    /// Fills the node for a state name: one slot holding the name.
    /// </summary>
    private void Initialize(StateName doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "STATENAME : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("STATENAME : ALD_SQL", doc.SID);
        m_name = doc.Name;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        // A single slot, so a description that lists STATE_NAME twice overflows and is reported
        // through the catch.
        m_values = new ValueData[1];
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code)
          {
            case "STATE_NAME":
              m_values[index] = new DbValueData(type.Properties[i], doc.Name);
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException("Наименование статуса не загружено.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    /// <summary>
    /// Fills the node for a property permission in a state: the enabled, mandatory and visible
    /// flags, plus the property and state ids.
    /// </summary>
    private void Initialize(StateProperty doc, DataNode parent)
    {
      DocumentType type = null;
      int index = 0;
      try
      {
        type = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "STATE2PROP : ALD_SQL"));
        m_id = doc.SID;
        m_code = DataHelper.CreateCode("STATE2PROP : ALD_SQL", doc.SID);
        m_name = "Допуск к свойству - " + doc.SID;
        m_parent = parent;
        m_remark = string.Empty;
        m_state = type.States[0].SID;
        m_type = type.Code + " : " + type.Product.Code;
        m_typeName = type.Name;
        m_values = new ValueData[5];
        // This is the only loop that upper-cases codes before matching, so a description listing
        // is_enable still fills IS_ENABLE. A null code throws and is wrapped below.
        for (int i = 0; i < type.Properties.Count; index++, i++)
          switch (type.Properties[i].Code.ToUpper())
          {
            case "IS_ENABLE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Enabled));
              break;
            case "PROP_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.Property));
              break;
            case "STATE_ID":
              m_values[index] = new DbValueData(type.Properties[i], GetId(doc.State));
              break;
            case "IS_MANDATORY":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Mandatory));
              break;
            case "IS_VISIBLE":
              m_values[index] = new DbValueData(type.Properties[i], Validate(doc.Visible));
              break;
            default:
              index--;
              break;
          }
      }
      catch (Exception e)
      {
        AladdinException ae = new AladdinException(" не загружен.", e);
        ae.AddParameter("Родительский документ", parent);
        ae.AddParameter("Документ", doc);
        throw ae;
      }
    }

    #endregion
    #region  Вспомогательные методы.

    /// <summary>
    /// Treats -1 as "no value": returns null for it and the boxed number otherwise. Example: -1 →
    /// null, 0 → 0, 25 → 25.
    /// </summary>
    private object Validate(int data)
    {
      if (-1 == data)
        return null;
      return data;
    }

    /// <summary>
    /// Booleans are exported as integers: true → 1, false → 0; the result is never null.
    /// </summary>
    private int Validate(bool data)
    {
      return data ? 1 : 0;
    }

    /// <summary>
    /// Turns an empty string into null. A null argument comes back as null and any other string
    /// unchanged, so empty and missing text are exported the same way.
    /// </summary>
    private object Validate(string data)
    {
      if (string.Empty == data)
        return null;
      return data;
    }
    
    /// <summary>
    /// Returns the database Id of a referenced document, or null when the reference is absent; the
    /// referenced document's SID is not used here.
    /// </summary>
    private object GetId(IDocumentInfo doc)
    {
      if (doc != null)
        return doc.Id;
      return null;
    }
    #endregion

    #region  Переопределенные методы (public override).
    
    /// <summary>
    /// Переопределение метода <see cref="Object.ToString"/> класса <see cref="Object"/>.
    /// </summary>
    /// <returns>Текстовое представление текущего объекта.</returns>
    public override string ToString()
    {
      // The state part is always the literal SYSTEM, whatever m_state holds. Example: id 42, name
      // Orders and type "ACTIONS : ALD_SQL" give "{ id=42; name=Orders; code=" then m_code, then
      // "; type=ACTIONS : ALD_SQL; state=SYSTEM }".
      return "{ id=" + m_id + "; name=" + m_name + "; code=" + m_code + "; type=" + m_type + "; state=SYSTEM }";
    }
    #endregion
  }
}
