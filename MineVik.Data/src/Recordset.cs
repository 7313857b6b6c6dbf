/*
 * Wraps a DataTable in a cursor with forward and backward movement. Every read, write and move
 * goes through the table's DefaultView, so Filter and Sort change both which rows are visible and
 * what each position means. _CurrentRecord holds the view index, where -1 means before the first
 * row, and BOF, EOF and RecordCount are all derived from it and the view count. Field handles hold
 * no data; each access looks up the column on the parent, so the same Field reads the new row once
 * the cursor moves. The set becomes open through Open or AddNew, and Close or Dispose disposes the
 * table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MineVik.Utility;

namespace MineVik.Data
{
	public class Recordset : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Starts with an empty table that is not yet open, so every read returns null or 0 until
		/// Open or AddNew is called.
		/// </summary>
		public Recordset()
		{
			_Table = new System.Data.Pcl.DataTable();
			_Fields = new FieldCollection(this);
		}

		public Recordset(System.Data.Pcl.DataTable dt)
			: this()
		{
			// A null table is ignored, which leaves the recordset closed.
			Open(dt);
		}

		#endregion

		#region Events

		public event EventHandler Opened;
		public event EventHandler Closed;
		public event EventHandler CursorPositionChanged;

		protected virtual void OnCursorPositionChanged()
		{
			if (CursorPositionChanged != null)
				CursorPositionChanged(this, new EventArgs());
		}

		protected virtual void OnOpened()
		{
			if (Opened != null)
				Opened(this, new EventArgs());
		}

		protected virtual void OnClosed()
		{
			if (Closed != null)
				Closed(this, new EventArgs());
		}

		#endregion

		#region Private Variables

		private FieldCollection _Fields;
		private int _CurrentRecord = -1;
		private System.Data.Pcl.DataTable _Table;
		private bool _IsOpen;
		private string _SQL;
		/// <summary>
		/// A new GUID string per instance, exposed read-only through InstanceID.
		/// </summary>
		private string _InstanceID = Guid.NewGuid().ToString();
		private bool bDisposed;

		#endregion

		#region Public Members

		public string InstanceID { get { return _InstanceID; } }

		public string CommandText
		{
			get
			{
				return _SQL;
			}
			set
			{
				_SQL = value;
			}
		}

		public string Filter
		{
			get
			{
				return _Table.DefaultView.RowFilter;
			}
			set
			{
				if (value != null)
					value = value.Replace("\t", " ").Replace("\r\n", " ").Replace("  ", " ").Replace(" , ", ", ").Replace("'{", "'").Replace("}'", "'");
				_Table.DefaultView.RowFilter = value;
				MoveFirst();
			}
		}

		public string Sort
		{
			get
			{
				return _Table.DefaultView.Sort;
			}
			set
			{
				if (value != null)
					value = value.Replace("\t", " ").Replace("\r\n", " ").Replace("  ", " ").Replace(" , ", ", ").Replace("'{", "'").Replace("}'", "'");
				_Table.DefaultView.Sort = value;
				MoveFirst();
			}
		}

		#endregion

		#region Properties

		public int AbsolutePosition
		{
			get
			{
				// One-based position: 0 before the first row, and 1 on the first row.
				return _CurrentRecord + 1;
			}
		}

		private int CurrentRecord
		{
			get
			{
				return _CurrentRecord;
			}
			set
			{
				// The event fires only when the position actually changes.
				if (_CurrentRecord != value)
				{
					_CurrentRecord = value;
					OnCursorPositionChanged();
				}
			}
		}

		public bool IsOpen
		{
			get
			{
				if (_Table == null)
					_IsOpen = false;
				return _IsOpen;
			}
		}

		public FieldCollection Fields
		{
			get
			{
				return _Fields;
			}
		}

		public Field this[string key]
		{
			get { return Fields[key]; }
		}

		public Field this[int index]
		{
			get { return Fields[index]; }
		}

		public bool EOF
		{
			get
			{
				bool bRet = false;

				if (IsOpen)
				{
					// EOF is also true at -1, so an open but empty set reports both BOF and EOF.
					bRet = !(_CurrentRecord < _Table.DefaultView.Count && _CurrentRecord >= 0);
				}
				else
					bRet = true;

				return bRet;
			}
		}

		public bool BOF
		{
			get
			{
				bool bRet = false;

				if (IsOpen)
				{
					bRet = _CurrentRecord < 0;
				}
				else
					bRet = true;

				return bRet;
			}
		}

		public int RecordCount
		{
			get
			{
				int nRet = 0;

				if (IsOpen)
				{
					nRet = _Table.DefaultView.Count;
				}
				else
					nRet = 0;

				return nRet;
			}
		}

		#endregion

		#region Functions

		public void MoveTo(int Index)
		{
			// Clamps the index: a negative one moves to 0, and one past the end moves to the last
			// row. On an empty set that last case sets -1.
			if (IsOpen)
				if (Index < 0)
					CurrentRecord = 0;
				else
					if (Index >= RecordCount)
						CurrentRecord = RecordCount - 1;
					else
						CurrentRecord = Index;
		}

		public void Delete()
		{
			if (_Table != null)
				if (_CurrentRecord >= 0)
				{
					// Removes the table row behind the current view position. The cursor then
					// steps back, so deleting row 0 leaves it at -1 (BOF).
					_Table.Rows.Remove((_Table.DefaultView[_CurrentRecord]).Row);
					CurrentRecord--;
				}
		}

		public void AddNew()
		{
			if (_Table != null)
			{
				System.Data.Pcl.DataRow row = _Table.NewRow();
				_Table.Rows.Add(row);
				// Adding a row also marks the set open, even if Open was never called.
				_IsOpen = true;
				int nPos = -1;
				// Searches the view for the new row, because a sort may place it anywhere and a
				// filter may hide it, which leaves the cursor at -1.
				for (int i = 0; i < _Table.DefaultView.Count; i++)
					if (_Table.DefaultView[i].Row == row) { nPos = i; break; }
				CurrentRecord = nPos;
			}
		}

		#region Implementation of ADO.Net Recordset Methods

		public void Open(System.Data.Pcl.DataTable dt)
		{
			if (dt != null)
			{
				// Replaces the current table, moves to its first visible row, and then raises
				// Opened.
				_Table = dt;
				_IsOpen = true;
				MoveFirst();
				OnOpened();
			}
		}
		#endregion

		#region Internal Methods

		internal bool ContainsColumn(string ColumnName)
		{
			bool bFound = false;

			if (IsOpen)
				bFound = _Table.Columns.Contains(ColumnName);

			return bFound;
		}

		internal object GetColumnValue(string ColumnName)
		{
			object retVal = null;

			if (IsOpen)
			{
				// An unknown column name throws; an open set with the cursor at -1 or at EOF has
				// no current row to read.
				if (!ContainsColumn(ColumnName))
					throw new Exception("Column \"" + ColumnName + "\" value cannot be retrieved because it is not contained in the column collection.");
				retVal = _Table.DefaultView[_CurrentRecord][ColumnName];
			}
			return retVal;
		}

		internal string GetColumnName(string ColumnName)
		{
			string retVal = String.Empty;

			if (IsOpen)
				retVal = _Table.Columns[ColumnName].ColumnName;

			return retVal;
		}

		internal string GetColumnName(int Index)
		{
			string retVal = String.Empty;

			if (IsOpen)
				retVal = _Table.Columns[Index].ColumnName;

			return retVal;
		}

		internal Type GetColumnType(string ColumnName)
		{
			Type retVal = null;

			if (IsOpen)
				retVal = _Table.Columns[ColumnName].DataType;

			return retVal;
		}

		internal Type GetColumnType(int Index)
		{
			Type retVal = null;

			if (IsOpen)
				retVal = _Table.Columns[Index].DataType;

			return retVal;
		}

		internal void AddColumn(string ColumnName, Type DataType)
		{
			_Table.Columns.Add(ColumnName, DataType);
		}


		internal int GetColumnCount()
		{
			int nRet = 0;

			if (IsOpen)
			{
				nRet = _Table.Columns.Count;
			}
			else
				nRet = 0;

			return nRet;
		}

		internal void SetColumnValue(string ColumnName, object Value)
		{
			if (IsOpen)
			{
				if (!ContainsColumn(ColumnName))
					throw new Exception("Column \"" + ColumnName + "\" value cannot be set because it is not contained in the column collection.");

				// A string written to a Guid column is parsed with the Guid constructor and throws
				// if it is malformed. Empty dates are stored as FromOADate(0).
				if (_Table.Columns[ColumnName].DataType.Equals(typeof(Guid)) && Value is string)
					Value = new Guid((string)Value);
				else if (Value is DateTime && NullHelpers.IsNullDate((DateTime)Value))
					Value = DateTimeExtensions.FromOADate(0d);

				(_Table.DefaultView[_CurrentRecord])[ColumnName] = Value;
			}
		}

		internal object GetColumnValue(int ColumnIndex)
		{
			object retVal = null;

			if (IsOpen)
				retVal = (_Table.DefaultView[_CurrentRecord])[ColumnIndex];

			return retVal;
		}

		/// <summary>
		/// Same conversions as the name-based setter, but an unknown index is not checked first.
		/// </summary>
		internal void SetColumnValue(int ColumnIndex, object Value)
		{
			if (IsOpen)
			{
				if (_Table.Columns[ColumnIndex].DataType.Equals(typeof(Guid)) && Value is string)
					Value = new Guid((string)Value);
				else if (Value is DateTime && NullHelpers.IsNullDate((DateTime)Value))
					Value = DateTimeExtensions.FromOADate(0d);

				(_Table.DefaultView[_CurrentRecord])[ColumnIndex] = Value;
			}
		}

		#endregion

		public void MoveNext()
		{
			if (IsOpen)
				if (!EOF)
				{
					// Can step one past the last row, which is where EOF becomes true; after that
					// the cursor stops.
					CurrentRecord++;
				}
		}

		public void MovePrevious()
		{
			// Stops at -1 and needs no open check, because BOF is already true when the set is
			// closed.
			if (!BOF)
				CurrentRecord--;
		}

		public void MoveFirst()
		{
			if (IsOpen && _Table.DefaultView.Count > 0)
				CurrentRecord = 0;
			else
				CurrentRecord = -1;
		}

		public void MoveLast()
		{
			if (IsOpen && _Table.DefaultView.Count > 0)
				CurrentRecord = RecordCount - 1;
			else
				CurrentRecord = -1;
		}

		public void Close()
		{
			// Disposes and drops the table, so the set stays closed and AddNew and Delete do
			// nothing until Open supplies a new table.
			_IsOpen = false;

			if (_Table != null)
			{
				_Table.Dispose();
				_Table = null;
			}

			OnClosed();
		}

		#endregion

		#region Helper Classes

		/// <summary>
		/// Lightweight handle bound to either a column index or a name; an index above -1 takes
		/// precedence. Nothing is cached, so each property access reads from the parent's current
		/// row.
		/// </summary>
		public class Field
		{
			private string _Key = String.Empty;
			private Recordset _Parent;
			private int _Index = -1;

			internal Field(Recordset Parent, int Index)
			{
				_Index = Index;
				_Parent = Parent;
			}

			internal Field(Recordset Parent, string Key)
			{
				_Key = Key;
				_Parent = Parent;
			}

			public Type DataType
			{
				get
				{
					if (_Index > -1)
						return _Parent.GetColumnType(_Index);
					else
						return _Parent.GetColumnType(_Key);
				}
			}

			public string Name
			{
				get
				{
					if (_Index > -1)
						return _Parent.GetColumnName(_Index);
					else
						return _Parent.GetColumnName(_Key);
				}
			}

			public object Value
			{
				get
				{
					object obj;

					if (_Index > -1)
						obj = _Parent.GetColumnValue(_Index);
					else
						obj = _Parent.GetColumnValue(_Key);

					// Guids are returned as upper-case strings rather than Guid values.
					if (obj is Guid)
						return obj.ToString().ToUpper();
					else
						return obj;
				}
				set
				{
					if (_Index > -1)
						_Parent.SetColumnValue(_Index, value);
					else
						_Parent.SetColumnValue(_Key, value);
				}
			}

			/// <summary>
			/// Each typed accessor goes through NullHandler, so database nulls become defaults
			/// based on the column's type.
			/// </summary>
			public string ValueString { get { return NullHandler.ToString(this); } }
			public int ValueInt32 { get { return NullHandler.ToInt32(this); } }
			public long ValueInt64 { get { return NullHandler.ToInt64(this); } }
			public decimal ValueDecimal { get { return NullHandler.ToDecimal(this); } }
			public float ValueFloat { get { return NullHandler.ToFloat(this); } }
			public double ValueDouble { get { return NullHandler.ToDouble(this); } }
			public bool ValueBool { get { return NullHandler.ToBool(this); } }
			public byte ValueByte { get { return NullHandler.ToByte(this); } }
			public DateTime ValueDateTime { get { return NullHandler.ToDateTime(this); } }
			public Int16 ValueInt16 { get { return NullHandler.ToInt16(this); } }
		}

		/// <summary>
		/// Column view over the parent: the count comes from the table, and it is 0 while the set
		/// is closed. Each indexer call creates a new Field.
		/// </summary>
		public class FieldCollection : IEnumerable
		{
			private Recordset _Parent;

			internal FieldCollection(Recordset Parent)
			{
				_Parent = Parent;
			}

			public int Count
			{
				get
				{
					return _Parent.GetColumnCount();
				}
			}

			public Field this[string Key]
			{
				get
				{
					return new Field(_Parent, Key);
				}
			}

			public Field this[int Index]
			{
				get
				{
					return new Field(_Parent, Index);
				}
			}

			public void Append(string ColumnName, Type DataType)
			{
				_Parent.AddColumn(ColumnName, DataType);
			}

			public bool Contains(string ColumnName)
			{
				return _Parent.ContainsColumn(ColumnName);
			}

			#region Implementation of IEnumerable

			public IEnumerator GetEnumerator()
			{
				return new FieldEnumerator(this);
			}

			#endregion
		}

		public class FieldEnumerator : IEnumerator
		{
			private Recordset.FieldCollection _Fields;
			private int _Index = -1;
			public FieldEnumerator(Recordset.FieldCollection fields)
			{
				_Fields = fields;
			}

			#region Implementation of IEnumerator

			object IEnumerator.Current
			{
				get { return _Fields[_Index]; }
			}

			public Field Current
			{
				get { return _Fields[_Index]; }
			}

			public void Reset()
			{
				_Index = -1;
			}

			public bool MoveNext()
			{
				// Yields indexes 0 to Count-1 and reads Count again on every step.
				if (_Index < _Fields.Count - 1)
				{
					++_Index;
					return true;
				}
				else
					return false;
			}

			#endregion
		}

		/// <summary>
		/// Enumerates rows by moving the recordset's own shared cursor and yielding the same
		/// FieldCollection each time. The first MoveNext rewinds only from BOF, so otherwise it
		/// starts at the current row.
		/// </summary>
		public class RecordsetEnumerator : IEnumerator
		{
			private Recordset _Recordset;
			private bool _Started;

			public RecordsetEnumerator(Recordset rs)
			{
				_Recordset = rs;
			}

			#region Implementation of IEnumerator

			object IEnumerator.Current
			{
				get { return _Recordset.Fields; }
			}

			public FieldCollection Current
			{
				get { return _Recordset.Fields; }
			}

			public void Reset()
			{
				_Recordset.MoveFirst();
				_Started = false;
			}

			public bool MoveNext()
			{
				if (_Started)
					_Recordset.MoveNext();
				else
				{
					_Started = true;
					if (_Recordset.BOF)
						_Recordset.MoveFirst();
				}
				return !_Recordset.EOF;
			}

			#endregion
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			// Closes the table only on an explicit Dispose; the finalizer passes false and so does
			// nothing.
			if (bDisposing && !bDisposed)
			{
				if (IsOpen)
					Close();
				bDisposed = true;
			}
		}

		#endregion

		~Recordset()
		{
			Dispose(false);
		}
	}
}
