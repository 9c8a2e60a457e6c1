/*
 * Static holder of the application settings registry: Load reads it from a path, Save writes it
 * back and GetNode looks a node up by path, each rethrowing failures as AladdinException.
 */
using System;

namespace Aladdin.Services
{
	public class AppConfig
	{
		/// <summary>
		/// Assigned only by Load, so Load must run before Save or GetNode.
		/// </summary>
		private static XmlRegistry g_registry;

		public static void Load(string path)
		{
			try 
			{
				g_registry = new XmlRegistry(path);
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException("Настройки приложения не загружены.", ex);
				failure.AddParameter("Путь к файлу настроек", path);
				throw failure;
			}
		}

		public static void Save()
		{
			try 
			{
				g_registry.Save();
			}
			catch(Exception ex)
			{
				throw new AladdinException("Настройки приложения не сохранены.", ex);
			}
		}

		public static ConfigNode GetNode(string path)
		{
			try 
			{
				return g_registry.Nodes[path];
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException("Узел по указанному пути не найден.", ex);
				failure.AddParameter("Путь к узлу", path);
				throw failure;
			}
		}
	}
}
