using System;
using System.IO;
using System.Windows.Forms;
using Aladdin.Services;
using Docman2.Data;
using Xunit;

namespace Docman2.Tests
{
	/// <summary>
	/// Компиляция методов после записи в БД (DbDataProvider.CompileActions и compiler.exe).
	/// </summary>
	public class CompileTests
	{
		// compiler.exe ищется в папке программы (Application.StartupPath); под тестами это папка
		// testhost, поэтому заместитель компилятора с его сборкой на время теста кладётся туда
		private static readonly string[] g_compiler = { "compiler.exe", "SqlServer.StandIn.dll" };

		[Fact]
		public void CompileCreatesProcedureOfMethodWithTextAndLogsMethodWithout()
		{
			ImportTests.Setup();
			foreach(string file in g_compiler)
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Application.StartupPath, file), true);
			try
			{
				string log = Aladdin.Utils.Docman2.Const.FILE_NONCRITICAL_LOG;
				DbDataProvider source = new DbDataProvider("source", ImportTests.REGIONS);
				DbDataProvider target = new DbDataProvider("target", ImportTests.REGIONS);
				target.Compile = true;

				ImportTests.Transfer(source, target, ImportTests.Regions(source));

				Assert.Equal(1, ImportTests.Count(Aladdin.Services.Const.QUERY_PROC_EXISTS, "dbo", "ap_demo_regions_edit"));
				Assert.Null(ImportTests.Target(Aladdin.Services.Const.QUERY_PROC_EXISTS, "dbo", "ap_demo_cities_edit"));
				Assert.Contains("ap_demo_cities_edit", File.ReadAllText(log));
				Assert.DoesNotContain("ap_demo_regions_edit", File.ReadAllText(log));
			}
			finally
			{
				ImportTests.CloseConnection();
				foreach(string file in g_compiler)
					File.Delete(Path.Combine(Application.StartupPath, file));
			}
		}
	}
}
