using System;

using System.IO;
using System.Text;

using System.Collections;
using System.Collections.Specialized;

using Aladdin.Services;
using Aladdin.Wizard;

using Aladdin.Utils.Docman2;

using Docman2.Data;

namespace Docman2.Workers
{
	/// <summary>
	/// Copies the selected records, with their requirements, children and kernel types, from the
	/// source provider to the target on the worker thread.
	/// </summary>
	internal class DataWriter : AsyncWorker
	{
		/// <summary>
		/// Исходные данные
		/// </summary>
		private DataProvider m_source = null;
		/// <summary>
		/// Целевая база
		/// </summary>
		private DataProvider m_target = null;
		/// <summary>
		/// Список док-тов для переноса
		/// </summary>
		private ArrayList m_data = null;
		/// <summary>
		/// Хешлист типов док-тов
		/// </summary>
		private Hashtable m_types = null;
		/// <summary>
		/// Хешлист зависимостей (список док-тов необходимых для трансляции данного типа документов)
		/// </summary>
		private Hashtable m_requrements = null;
		/// <summary>
		/// Тут храняться типы док-тов ядра
		/// </summary>
		private DataNode[] m_kernel = null;
		/// <summary>
		/// Хеш регулирующий некоторые модификации (например экспорт)
		/// </summary>
		private Hashtable m_wizardData;
		public DataWriter(Hashtable wizardData)
		{
			try
			{
				// Missing keys or values of the wrong type show up as an initialization failure of
				// the writer.
				m_source = (DataProvider)wizardData["DATA_SOURCE"];
				m_target = (DataProvider)wizardData["DATA_TARGET"];
				m_data = (ArrayList)wizardData["SELECTED_RECORDS"];
				m_types = new Hashtable();
				m_requrements = new Hashtable();
				m_wizardData = wizardData;
			}
			catch(Exception ex)
			{
				throw new AladdinException("Переносчик данных не инициализирован.", ex);
			}
		}

		/// <summary>
		/// Загрузка дочерних узлов указанной записи
		/// </summary>
		/// <param name="record">Родительская запись</param>
		private void LoadChildren(DataNode record, int index)
		{
			try
			{
				DataNode[] children = null;
				// Children are inserted right after their parent and flagged WriteChildren, so the
				// load loop later visits them and pulls in their own children, going down the
				// whole tree.
				children = m_source.GetChildren(record);
				//Дополняем источники информации дочерними элементами
				for(int i=0; i < children.Length; i++ )
				{
					children[i].Processing |= WriterBehavior.WriteChildren;
				}
				// InsertRange changes m_data while LoadData is iterating over it; this works only
				// because the loop bound reads m_data.Count again on every pass.
				m_data.InsertRange(index, children);
			}
			catch(Exception ex)
			{
				AladdinException _ex = new AladdinException("Дочерние документы для заданного не получены.", ex);
				_ex.AddParameter("Родительский документ", record);
				throw _ex;
			}
		}
		/// <summary>
		/// Сохранение списка типов документов
		/// </summary>
		private void SaveTypesList()
		{
			StringBuilder  buffer = null;
			StreamWriter writer = null;
			buffer = new StringBuilder();
			foreach(DataNode _node in m_kernel)
			{
				// Only records of the TYPES : ALD_SQL type that will really be written are listed;
				// kernel types marked IdentifyOnly are left out.
				if((WriterBehavior.IdentifyOnly & _node.Processing) != WriterBehavior.IdentifyOnly && _node.Type == "TYPES : ALD_SQL")
				{
					buffer.Append(_node.Name);
					buffer.Append(" (");
					buffer.Append(_node.Code);
					buffer.Append(")");
					buffer.Append(Environment.NewLine);
				}
			}
			// An earlier list is removed first, so the file holds only this run's types.
			if(File.Exists(Const.FILE_TYPES_LIST))
			{
				File.Delete(Const.FILE_TYPES_LIST);
			}
			using(writer = File.CreateText(Const.FILE_TYPES_LIST))
			{
				writer.Write(buffer.ToString());
			}
		}
		/// <summary>
		/// Загрузка необходимых данных
		/// </summary>
		/// <param name="state"></param>
		private void LoadData(ProgressState state)
		{
			DataNode _record = null;
			DataNode[] _requrement = null;
			StringCollection requeredTypes = null;
			try
			{
				if(!m_source.Opened)
				{
					m_source.Open();
				}
				requeredTypes = new StringCollection();
				//-------------------------------------
				state.Next();
				//-------------------------------------
				for(int recordIndx = 0; recordIndx < m_data.Count; recordIndx ++)
				{
					_record = (DataNode)m_data[recordIndx];
					state.Update(_record.ToString());
					_requrement = m_source.GetRequirements(_record);
					//Выдергиваем из описателя необходимых данных список 
					//типов доках для переноса
					for(int _reqIndx = 0; _reqIndx < _requrement.Length; _reqIndx ++)
					{
						// Collects the distinct types of all requirements and records, which then
						// decides which kernel types get loaded.
						if(!requeredTypes.Contains(_requrement[_reqIndx].Type))
						{
							requeredTypes.Add(_requrement[_reqIndx].Type);
						}
					}
					if(!requeredTypes.Contains(_record.Type))
					{
						requeredTypes.Add(_record.Type);
					}
					//если задан флаг процессинга вставлять дочерние элементы, сделаем это
					if((_record.Processing & WriterBehavior.WriteChildren) == WriterBehavior.WriteChildren)
					{
						LoadChildren(_record, recordIndx + 1);
					}
					// Hashtable.Add throws on a duplicate key, so the same record appearing twice
					// in m_data stops the load.
					m_requrements.Add(_record, _requrement);
				}
				//-------------------------------------
				state.Next();
				//-------------------------------------
				//Загружаем карточку типов документом
				m_kernel = m_source.GetKernel(state, requeredTypes);
				// Only the presence of this key matters; when it is there, all kernel types are
				// marked IdentifyOnly, so they go out of the saved list as well.
				if(m_wizardData.Contains("DONT_SAVE_TYPES"))
				{
					for(int i = 0; i < m_kernel.Length; i ++)
					{
						m_kernel[i].Processing |= WriterBehavior.IdentifyOnly;
					}
				}
				SaveTypesList();
			}
			catch(Exception ex)
			{
				// источник закрывается и при неудаче: приёмник тогда не открывается
				m_source.Close();
				throw new AladdinException("Данные из источника не загружены.", ex);
			}
		}
		/// <summary>
		/// Открываем довабочую базу
		/// </summary>
		private void OpenTarget()
		{
			try
			{
				// The source is closed before the target is opened, so the two connections are
				// never open together.
				m_source.Close();
				if(!m_target.Opened)
				{
					m_target.Open();
				}
			}
			catch(Exception ex)
			{
				throw new AladdinException("Приёмник данных не открыт.", ex);
			}
		}
		/// <summary>
		/// Трансляция документов
		/// </summary>
		/// <param name="state">Окно состояния процесса</param>
		private void WriteData(ProgressState state)
		{
			DataNode _record = null;
			DataNode[] _requrement = null;
			// Stays true unless every record was appended, so EndWrite is told to commit only
			// after a fully successful pass.
			bool _exception = true;
			try
			{
				//-------------------------------------
				state.Next();
				//-------------------------------------
				try
				{
					m_target.BeginWrite(state, m_kernel);
					//-------------------------------------
					state.Next();
					//-------------------------------------
					for(int recordIndx = 0; recordIndx < m_data.Count; recordIndx ++)
					{
						_record = (DataNode)m_data[recordIndx];
						_requrement = (DataNode[])m_requrements[_record];
						state.Update(_record.ToString());
						m_target.Append(_record, _requrement);
					}
					_exception = false;
				}
				finally
				{
					//-------------------------------------
					state.Next();
					//-------------------------------------
					m_target.EndWrite(!_exception);
					//-------------------------------------
					state.Next();
					//-------------------------------------
				}
			}
			catch(Exception ex)
			{
				// приёмник закрывается и при неудачной записи
				m_target.Close();
				throw new AladdinException("Данные в приёмник не записаны.", ex);
			}
		}
		/// <summary>
		/// Thread function
		/// </summary>
		protected override void Execute()
		{
			ProgressState state = null;
			try
			{
				state = (ProgressState)m_state;
				// The seventh step, compilation, is shown only for a DbDataProvider target that
				// has Compile set; the steps must stay in step with the Next calls in LoadData and
				// WriteData.
				if(m_target is DbDataProvider && ((DbDataProvider)m_target).Compile)
				{
					state.SetTasksList(new string[]{
													   "Загрузка документов",
													   "Загрузка документов ядра",
													   "Подготовка к записи",
													   "Сохранение документов ядра",
													   "Сохранение документов",
													   "Подтверждение записи",
													   "Компиляция методов"});
				}
				else
				{
					state.SetTasksList(new string[]{
													   "Загрузка документов",
													   "Загрузка документов ядра",
													   "Подготовка к записи",
													   "Сохранение документов ядра",
													   "Сохранение документов",
													   "Подтверждение записи"});
				}
				LoadData(state);
				OpenTarget();
				WriteData(state);
				m_target.Close();
				OnCompleted(EventArgs.Empty);
			}
			catch(Exception ex)
			{
				// Any failure is reported through OnTerminated rather than thrown out of the
				// worker thread.
				OnTerminated(ex);
			}
		}
	}
}
