namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Кодовые слова типов документов системного расширения
	/// </summary>
	public sealed class TypeCodes
	{
		/// <summary>
		/// Методы
		/// </summary>
		public const string ACTION = "ACTIONS : ALD_SQL";
		/// <summary>
		/// Отношения между методами
		/// </summary>
		public const string ACTION2RELATION = "ACTION2RELATION : ALD_SQL";
		/// <summary>
		/// Связи между свойствами методов
		/// </summary>
		public const string ACTION2RELATION2PROPS = "ACTION2RELATION2PROPS : ALD_SQL";
		/// <summary>
		/// Псевдонимы
		/// </summary>
		public const string ALIAS = "ALIASES : ALD_SQL";
		/// <summary>
		/// Сопровождающие документы
		/// </summary>
		public const string BIND = "BINDS : ALD_SQL";
		/// <summary>
		/// Вычисляемые свойства
		/// </summary>
		public const string CALCPROP = "CALCPROP : ALD_SQL";
		/// <summary>
		/// Типы документов
		/// </summary>
		public const string TYPE = "TYPES : ALD_SQL";

		/// <summary>
		/// Условие выборки документов по методу
		/// </summary>
		public const string FILTER_ARG = "FILTER2ACTION : ALD_SQL";
		/// <summary>
		/// Генераторы номеров
		/// </summary>
		public const string NUMGEN = "NUMGEN : ALD_SQL";
		/// <summary>
		/// Номерные шаблоны
		/// </summary>
		public const string PATTERN = "PATTERN : ALD_SQL";
		/// <summary>
		/// Аргументы шаблонов
		/// </summary>
		public const string PATTERN_ARG = "PATTERN_ARGS : ALD_SQL";
		/// <summary>
		/// Продукты
		/// </summary>
		public const string PRODUCT = "ALADDIN_PRODUCT : ALD_SQL";
		/// <summary>
		/// Свойства
		/// </summary>
		public const string PROPERTY = "PROPS : ALD_SQL";
		/// <summary>
		/// Связи
		/// </summary>
		public const string RELATION = "RELATION : ALD_SQL";
		/// <summary>
		/// Площадки
		/// </summary>
		public const string SITE = "SITE : ALD_SQL";

		/// <summary>
		/// Состояния
		/// </summary>
		public const string STATE = "STATES : ALD_SQL";
		/// <summary>
		/// Допуск к методу
		/// </summary>
		public const string STATE2ACTION = "STATE2ACTION : ALD_SQL";
		/// <summary>
		/// Наименования состояний
		/// </summary>
		public const string STATE_NAME = "STATENAME : ALD_SQL";
		/// <summary>
		/// Допуск к свойству
		/// </summary>
		public const string STATE2PROP = "STATE2PROP : ALD_SQL";
		/// <summary>
		/// Простые типы данных команд
		/// </summary>
		public const string SIMPLES = "SIMPLES : ALD_SQL";
		/// <summary>
		/// Типизированные простые типы данных команд
		/// </summary>
		public const string SIMPLES_TYPED = "SIMPLES_BLOCK1 : ALD_JDOE";
		/// <summary>
		/// Специальный тип для контроля версионности
		/// </summary>
		public const string VERSION_SUPPORT = "VERSION_SUPPORT : ALD_SQL";
	}
}
