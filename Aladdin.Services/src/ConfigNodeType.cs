namespace Aladdin.Services
{
	/// <summary>
	/// Вид узла настроек. Section и String - другие имена ветви (Node): так их сравнивают
	/// страницы мастера и провайдер xml.
	/// </summary>
	public enum ConfigNodeType
	{
		Node,
		Value,
		Section = Node,
		String = Node
	}
}
