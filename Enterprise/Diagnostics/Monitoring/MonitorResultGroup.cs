/*
 * A monitor result that also keeps an ordered list of child results in an ArrayList, which lets a
 * test group return one result that holds each of its members' results. The typed members forward
 * straight to the list. The explicit IList members first check the argument with
 * ArgumentValidation.CheckExpectedType against IMonitorResult, then call the typed overloads.
 */
using System;
using System.Collections;
using Enterprise.Validation;

namespace Enterprise.Diagnostics.Monitoring
{

	[Serializable]
	public class MonitorResultGroup : MonitorResult, IMonitorResultGroup
	{
		private ArrayList _monitorResults = new ArrayList();
		
		/// <summary>
		/// With no test given, the inherited test identity fields stay null.
		/// </summary>
		public MonitorResultGroup()
		{
		}
		
		public MonitorResultGroup(IMonitorTest test) : base (test) {}
	
		protected System.Collections.ArrayList MonitorResults
		{
			get { return _monitorResults; }
		}

		public IMonitorResult this[int index]
		{
			// The "as" cast yields null for a stored item that isn't an IMonitorResult, rather
			// than throwing.
			get { return MonitorResults[index] as IMonitorResult ; }
			set { MonitorResults[index] = value; }
		}

		public void Insert(int index, IMonitorResult value)
		{ MonitorResults.Insert(index,value); }

		public void Remove(IMonitorResult value)
		{ MonitorResults.Remove(value); }

		public bool Contains(IMonitorResult value)
		{ return MonitorResults.Contains(value); }
	
		public int IndexOf(IMonitorResult value)
		{ return MonitorResults.IndexOf(value); }
	
		public int Add(IMonitorResult value)
		{ return MonitorResults.Add(value); }
	
		/// <summary>
		/// Always false: the list can be changed through every mutating member.
		/// </summary>
		public bool IsReadOnly
		{ get { return false; } }

		object System.Collections.IList.this[int index]
		{
			get { return this[index]; }
			// The type check comes before the assignment, so a non-IMonitorResult value is
			// rejected before the "as" cast could turn it into a stored null.
			set { ArgumentValidation.CheckExpectedType(value,typeof(IMonitorResult),"value"); this[index] = value as IMonitorResult; }
		}

		public void RemoveAt(int index)
		{ MonitorResults.RemoveAt(index); }

		void System.Collections.IList.Insert(int index, object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorResult),"value"); Insert( index, value as IMonitorResult); }
		
		void System.Collections.IList.Remove(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorResult),"value"); Remove( value as IMonitorResult); }

		bool System.Collections.IList.Contains(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorResult),"value"); return Contains( value as IMonitorResult); }

		public void Clear()
		{ MonitorResults.Clear(); }

		int System.Collections.IList.IndexOf(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorResult),"value"); return IndexOf( value as IMonitorResult); }
	
		int System.Collections.IList.Add(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorResult),"value"); return Add( value as IMonitorResult); }
		
		public bool IsFixedSize
		{ get { return MonitorResults.IsFixedSize;} }

        public bool IsSynchronized
		{ get { return MonitorResults.IsSynchronized; } }

		public int Count
		{ get { return MonitorResults.Count; } }

		/// <summary>
		/// Copies the child results into the array starting at the given index, with the same
		/// bounds rules as ArrayList.CopyTo.
		/// </summary>
		public void CopyTo(Array array, int index)
		{ MonitorResults.CopyTo(array,index); }

		public object SyncRoot
		{ get { return MonitorResults.SyncRoot; } }

		public System.Collections.IEnumerator GetEnumerator()
		{ return MonitorResults.GetEnumerator(); }
		
	}
}
