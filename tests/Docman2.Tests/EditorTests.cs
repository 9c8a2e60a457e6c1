/*
 * Tests FConfigEditor by calling its private commands through PackageTests.Field and
 * PackageTests.Call. Open builds a small XmlRegistry and selects SERVER. Answer fills in the modal
 * input dialog the moment it is shown, so a command that waits on ShowDialog can return. Each
 * editor test then checks that the registry, the tree and the value list agree. The error-report
 * region builds a three-level exception chain and checks AladdinException's text, its
 * SourceMessage, the error dialog's stepping through causes, and lasterror.log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Aladdin.Services;
using Xunit;

namespace Docman2.Tests
{
	/// <summary>
	/// Редактор настроек без показа его окна: закрытые методы FConfigEditor вызываются через
	/// отражение, а окна ввода отвечают сами - при показе получают ответ и OK.
	/// </summary>
	public class EditorTests
	{
		#region Помощники

		/// <summary>
		/// These flags reach private instance and static members such as m_lastActive.
		/// </summary>
		private const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// Окно ввода, показанное внутри action, заполняется fill и закрывается кнопкой OK.
		/// </summary>
		private static void Answer(Form box, Action fill, Action action)
		{
			// VisibleChanged fires both when the dialog is shown and when it is hidden, so the
			// handler answers only when Visible is true. Setting DialogResult closes the modal
			// dialog, which lets action's ShowDialog return OK.
			EventHandler answer = delegate
			{
				if(box.Visible)
				{
					fill();
					box.DialogResult = DialogResult.OK;
				}
			};
			box.VisibleChanged += answer;
			try
			{
				action();
			}
			finally
			{
				// The dialog is a static instance shared by all tests, so the handler must be
				// removed, or it would answer dialogs in later tests.
				box.VisibleChanged -= answer;
			}
		}

		/// <summary>
		/// Реестр SERVER (Port = 1433, узел DB) и BACKUP (User = sa) в редакторе; выбран SERVER.
		/// </summary>
		private static FConfigEditor Open(out XmlRegistry registry)
		{
			registry = new XmlRegistry();
			ConfigNode server = new ConfigNode("SERVER", registry);
			new ConfigValue("Port", server, "1433");
			new ConfigNode("DB", server);
			new ConfigValue("User", new ConfigNode("BACKUP", registry), "sa");

			FConfigEditor editor = new FConfigEditor(registry);
			// The tree lists BACKUP before SERVER, so SERVER is at index 1. The assert guards this
			// order.
			Tree(editor).SelectedNode = Tree(editor).Nodes[1];
			Assert.Equal("SERVER", Tree(editor).SelectedNode.Text);
			return editor;
		}

		private static TreeView Tree(FConfigEditor editor)
		{
			return (TreeView)PackageTests.Field(editor, "tvNodesView");
		}

		private static ListView List(FConfigEditor editor)
		{
			return (ListView)PackageTests.Field(editor, "lvValuesView");
		}

		/// <summary>
		/// Выбор строки списка значений; выбор списком учитывается, когда у него есть окно.
		/// </summary>
		private static void SelectFirstValue(FConfigEditor editor)
		{
			// Reading Handle creates the list's window, without which a selection is not counted.
			// DisplayValues then fills the list from the selected node.
			Assert.NotEqual(IntPtr.Zero, List(editor).Handle);
			PackageTests.Call(editor, "DisplayValues");
			List(editor).Items[0].Selected = true;
			Activate(editor, List(editor));
		}

		private static void Activate(FConfigEditor editor, Control pane)
		{
			// m_lastActive decides which pane commands such as delete and modify act on. The tests
			// set it directly because focus never moves without a shown window.
			editor.GetType().GetField("m_lastActive", ANY).SetValue(editor, pane);
		}

		#endregion

		#region Редактор

		[Fact]
		public void AddChildNodeGoesUnderSelectedNode()
		{
			XmlRegistry registry;
			FConfigEditor editor = Open(out registry);
			// The input dialog is the static g_dialog of InputBox, the same instance that
			// EditAddChild shows.
			FInputBox box = (FInputBox)PackageTests.Field(typeof(InputBox), "g_dialog");

			Answer(box, delegate { box.Value = "LOG"; }, delegate { Assert.True((bool)PackageTests.Call(editor, "EditAddChild")); });

			Assert.Equal(ConfigNodeType.Node, registry.Nodes[@"SERVER\LOG"].NodeType);
			// LOG is at index 1 under SERVER because DB is already at index 0.
			Assert.Equal("LOG", Tree(editor).SelectedNode.Nodes[1].Text);
			// Once the registry has changed, the window title ends with "*]".
			Assert.EndsWith("*]", editor.Text);
			editor.Dispose();
		}

		[Fact]
		public void AddValueStoresNameAndTextAndSuggestsSiblingNames()
		{
			XmlRegistry registry;
			FConfigEditor editor = Open(out registry);
			FValueBox box = (FValueBox)PackageTests.Field(typeof(ValueBox), "g_dialog");
			ComboBox names = (ComboBox)PackageTests.Field(box, "cbName");
			string[] offered = null;

			Answer(box, delegate
			{
				offered = new string[names.Items.Count];
				names.Items.CopyTo(offered, 0);
				box.ValueName = "Host";
				box.Value = "localhost";
			}, delegate { Assert.True((bool)PackageTests.Call(editor, "EditAddValue")); });

			// The value-name combo offers names already used in the registry: User from BACKUP,
			// then Port from SERVER.
			Assert.Equal(new string[] { "User", "Port" }, offered);
			Assert.Equal("localhost", registry.GetString(@"SERVER\Host"));
			// The new value is appended as the last row of the list.
			Assert.Equal("Host", List(editor).Items[List(editor).Items.Count - 1].Text);
			editor.Dispose();
		}

		[Fact]
		public void ModifyValueChangesNameAndText()
		{
			XmlRegistry registry;
			FConfigEditor editor = Open(out registry);
			FValueBox box = (FValueBox)PackageTests.Field(typeof(ValueBox), "g_dialog");
			SelectFirstValue(editor);

			Answer(box, delegate
			{
				// The dialog opens filled with the selected value, here Port.
				Assert.Equal("Port", box.ValueName);
				box.ValueName = "PortNumber";
				box.Value = "1500";
			}, delegate { PackageTests.Call(editor, "EditModify"); });

			// Renaming removes the value under its old name instead of copying it.
			Assert.Null(registry.Nodes[@"SERVER\Port"]);
			Assert.Equal("1500", registry.GetString(@"SERVER\PortNumber"));
			Assert.Equal("PortNumber", List(editor).Items[0].Text);
			Assert.Equal("1500", List(editor).Items[0].SubItems[1].Text);
			editor.Dispose();
		}

		[Fact]
		public void RenamedNodeLabelRenamesRegistryNode()
		{
			XmlRegistry registry;
			FConfigEditor editor = Open(out registry);
			TreeNode db = Tree(editor).SelectedNode.Nodes[0];

			// The label-edit handler is called directly, with event arguments that carry the new
			// label.
			PackageTests.Call(editor, "tvNodesView_AfterLabelEdit", Tree(editor), new NodeLabelEditEventArgs(db, "MAINDB"));

			Assert.Null(registry.Nodes[@"SERVER\DB"]);
			Assert.Equal(ConfigNodeType.Node, registry.Nodes[@"SERVER\MAINDB"].NodeType);
			editor.Dispose();
		}

		[Fact]
		public void DeleteValueRemovesItFromRegistry()
		{
			XmlRegistry registry;
			FConfigEditor editor = Open(out registry);
			SelectFirstValue(editor);

			// The list is the last active pane, so EditDelete removes the selected value and
			// leaves the DB node.
			PackageTests.Call(editor, "EditDelete");

			Assert.Null(registry.Nodes[@"SERVER\Port"]);
			Assert.Equal(0, List(editor).Items.Count);
			Assert.NotNull(registry.Nodes[@"SERVER\DB"]);
			editor.Dispose();
		}

		[Fact]
		public void DeleteNodeRemovesItWithItsChildren()
		{
			XmlRegistry registry;
			FConfigEditor editor = Open(out registry);
			Activate(editor, Tree(editor));

			// With the tree active, EditDelete removes the selected SERVER node along with DB and
			// Port. Only BACKUP remains in the registry and in the tree.
			PackageTests.Call(editor, "EditDelete");

			Assert.Null(registry.Nodes["SERVER"]);
			Assert.Equal(1, registry.Nodes.Count);
			Assert.Equal(1, Tree(editor).Nodes.Count);
			editor.Dispose();
		}

		#endregion

		#region Отчет об ошибке

		/// <summary>
		/// Цепочка как при сломанном файле настроек: чужая причина, своя ошибка с путем, внешняя.
		/// </summary>
		private static AladdinException Chain()
		{
			try
			{
				try
				{
					// The innermost cause is a foreign exception. It shows up later as the
					// "Причина" parameter of the AladdinException that wraps it.
					throw new System.Xml.XmlException("Тег не закрыт.");
				}
				catch(Exception ex)
				{
					AladdinException inner = new AladdinException("Файл настроек не прочитан.", ex);
					inner.AddParameter("Путь к файлу настроек", "broken.xml");
					// A second value under the same parameter name does not replace the first:
					// only broken.xml reaches the text.
					inner.AddParameter("Путь к файлу настроек", "другой.xml");
					throw inner;
				}
			}
			catch(AladdinException inner)
			{
				try
				{
					throw new AladdinException("Настройки приложения не загружены.", inner);
				}
				catch(AladdinException outer)
				{
					return outer;
				}
			}
		}

		[Fact]
		public void ExceptionTextHoldsOwnParametersOnly()
		{
			AladdinException outer = Chain();
			string inner = outer.InnerException.ToString();

			// The outer exception's text has its own message and no parameters. The inner
			// exception's parameters do not leak into it.
			Assert.Equal("{ Настройки приложения не загружены.\t }", outer.ToString());
			Assert.StartsWith("{ Файл настроек не прочитан.\t", inner);
			Assert.Contains("Причина = Тег не закрыт.; ", inner);
			Assert.Contains("Путь к файлу настроек = broken.xml; ", inner);
			Assert.DoesNotContain("другой.xml", inner);
			// SourceMessage goes down the whole chain to the foreign cause's message.
			Assert.Equal("Тег не закрыт.", outer.SourceMessage);
		}

		[Fact]
		public void ErrorDialogStepsThroughCausesAndWritesLog()
		{
			FErrorDialog dialog = (FErrorDialog)PackageTests.Field(typeof(FErrorDialog), "g_errDialog");
			Label message = (Label)PackageTests.Field(dialog, "lbMessage");
			ListView parameters = (ListView)PackageTests.Field(dialog, "lvParameters");
			Button reason = (Button)PackageTests.Field(dialog, "btnReason");
			Button consequence = (Button)PackageTests.Field(dialog, "btnConsequence");
			Button info = (Button)PackageTests.Field(dialog, "btnShowInfo");
			// The handler fills these six slots while the dialog is open. They are checked after
			// ShowDialog returns.
			string[] seen = new string[6];
			EventHandler look = delegate
			{
				if(!dialog.Visible)
				{
					return;
				}
				// сначала самая глубокая своя ошибка, "<<<" недоступна
				seen[0] = message.Text + "|" + reason.Enabled + "|" + consequence.Enabled;
				foreach(ListViewItem item in parameters.Items)
				{
					seen[1] += item.Text + "=" + item.SubItems[1].Text + ";";
				}
				seen[2] = info.Text;
				// The info button switches its caption between "Параметры >>" and "Параметры <<".
				// The caption is recorded before and after the click.
				info.PerformClick();
				seen[3] = info.Text;
				// Moving to the consequence shows the outer error, which has no parameters. It
				// disables moving further out and enables going back to the reason.
				consequence.PerformClick();
				seen[4] = message.Text + "|" + reason.Enabled + "|" + consequence.Enabled;
				seen[5] = parameters.Items.Count.ToString();
				((Button)PackageTests.Field(dialog, "btnClose")).PerformClick();
			};
			dialog.VisibleChanged += look;
			try
			{
				Chain().ShowDialog();
			}
			finally
			{
				dialog.VisibleChanged -= look;
			}

			Assert.Equal("Файл настроек не прочитан.|False|True", seen[0]);
			Assert.Contains("Путь к файлу настроек=broken.xml;", seen[1]);
			Assert.Contains("Причина=Тег не закрыт.;", seen[1]);
			Assert.Equal("Параметры >>", seen[2]);
			Assert.Equal("Параметры <<", seen[3]);
			Assert.Equal("Настройки приложения не загружены.|True|False", seen[4]);
			Assert.Equal("0", seen[5]);
			// файл лежит в папке программы (здесь - исполнителя тестов)
			string path = Path.Combine(Application.StartupPath, "lasterror.log");
			string log = File.ReadAllText(path);
			File.Delete(path);
			// The log lists the inner error before the outer one, together with the foreign cause.
			Assert.True(log.IndexOf("Файл настроек не прочитан.") < log.IndexOf("Настройки приложения не загружены."));
			Assert.Contains("Тег не закрыт.", log);
		}

		#endregion
	}
}
