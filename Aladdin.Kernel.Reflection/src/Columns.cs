namespace Aladdin.Services.Errors
{
	// Номера столбцов в наборах данных, возвращаемых хранимыми процедурами ядра.
	// Столбцы 0..5 общие (идентификатор, родитель, связь, состояние, наименование,
	// примечание); у записей с версией последние 9 столбцов - блок версии.

	/// <summary> Тип документа: ap_type_load, набор 1.
	/// </summary>
	internal sealed class TYPES
	{
		public const int CODE = 6;
		public const int NAME_QUERY = 7;
		public const int CLASS_ID = 8;
		public const int REMARK_QUERY = 9;
		public const int PRODUCT_ID = 10;
	}
}

// Номера столбцов записей, что ядро отдаёт вместе с типами: фильтры, генераторы, шаблоны.
namespace Aladdin.Kernel.Interaction
{
	/// <summary> Аргумент фильтра метода: ap_type_load, набор 12.
	/// </summary>
	internal sealed class FILTER2ACTION
	{
		public const int FILTER_TYPE = 6;
		public const int FIELD_CODE = 7;
		public const int FIELD_TYPE = 8;
		public const int KLEN = 9;
		public const int KPREC = 10;
		public const int KSCALE = 11;
		public const int INITORDER = 12;
		public const int FORMULA = 13;
		public const int FORMULA_END = 14;
		public const int FILTER_CODE = 15;
		public const int PROP_SELECT_ID = 16;
	}

	/// <summary> Генератор номеров: ap_numgens_load, набор 2 (без блока версии).
	/// </summary>
	internal sealed class NUMGEN
	{
		public const int CODE = 6;
		public const int VAL = 7;
	}

	/// <summary> Шаблон: ap_patterns_load, набор 2.
	/// </summary>
	internal sealed class PATTERN
	{
		public const int PAT_CLASS_ID = 6;
		public const int PRODUCT_ID = 7;
	}

	/// <summary> Аргумент шаблона: ap_patterns_load, набор 3.
	/// </summary>
	internal sealed class PATTERNARG
	{
		public const int ORDER_INDEX = 6;
		public const int ARG_LABEL = 7;
		public const int ARG_REQ = 8;
		public const int DEFVAL = 9;
		public const int TYPE_CHOOSE_FIELD_NAME = 10;
		public const int TYPE_CHOOSE_ID = 11;
		public const int ACTION_CHOOSE_ID = 12;
	}
}
