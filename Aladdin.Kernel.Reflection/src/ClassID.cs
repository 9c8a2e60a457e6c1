namespace Aladdin.Kernel.Reflection
{
	/// <summary> Классы связей ядра.
	/// </summary>
	public sealed class ClassID
	{
		// связь по идентификатору
		public const int Link = 4;
	}
}
