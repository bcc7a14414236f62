/*
 * A monitor test that holds child tests in an ArrayList and runs them in list order as one test.
 * RunTest from the base calls the CreateResult override to get a MonitorResultGroup, then the
 * ExecuteTest override. ExecuteTest calls the PreExecuteTest hook, then runs each child, adds the
 * child's result to the group result, and writes a numbered summary plus the child's output into
 * the group's output. The group's status is the child status with the highest enum value. Children
 * can also be found or run alone by exact name.
 */
using System;
using System.Collections;
using Enterprise.Validation;

namespace Enterprise.Diagnostics.Monitoring
{
	[Serializable]
	public class MonitorTestGroupBase : MonitorTestBase, IMonitorTestGroup
	{
		private ArrayList _monitorTests = new ArrayList();

		public MonitorTestGroupBase() { }

		public MonitorTestGroupBase(string name)
		{
			Name = name;
		}

		/// <summary>
		/// ExecuteTest casts its result to MonitorResultGroup, so a subclass that returns another
		/// result type here gets a null group and a NullReferenceException on the first child.
		/// </summary>
		protected override IMonitorResult CreateResult()
		{
			return new MonitorResultGroup(this);
		}

		protected override void ExecuteTest(IMonitorResult monitorResult)
		{
			// Starts at NotRan, so a group with no children reports NotRan. The comparison below
			// keeps the status with the largest enum value seen.
			RunStatusEnum overallStatus = RunStatusEnum.NotRan;
			MonitorResultGroup resultGroup = monitorResult as MonitorResultGroup;
		
			// The hook runs once, before any child runs, and can write to the group result first.
			PreExecuteTest(monitorResult);

			for ( int i=0; i < Count; i++ )
			{
				IMonitorResult thisResult = this[i].RunTest();
				resultGroup.Add(thisResult);
                
				RunStatusEnum status = thisResult.RunStatus;

				// Remember the worst run status for the overall
				if ( status > overallStatus )
				{
					overallStatus = status;
				}
				
				// Marks any status other than Success, so a failed child at index 1 named "Fail"
				// writes "[1] Test: Fail *** Failure ***".
				string statusStr = status.ToString();
				if ( status != RunStatusEnum.Success )
				{
					statusStr = "*** " + status.ToString() + " ***";
				}

				monitorResult.OutputBuilder.Append(string.Format("[{0}] Test: {1} {2}\n",i,thisResult.TestName,statusStr));
				monitorResult.OutputBuilder.Append(thisResult.Output);

				monitorResult.OutputBuilder.Append("\n");
				monitorResult.OutputBuilder.Append("---\n");
				
			}
			
			monitorResult.RunStatus = overallStatus;
		}
		
		protected virtual void PreExecuteTest(IMonitorResult monitorResult)
		{
			
		}

		/// <summary>
		/// Runs only the first child whose Name equals testName with case-sensitive ordinal
		/// comparison, without calling PreExecuteTest. It throws Exception when no child matches.
		/// </summary>
		public IMonitorResult RunTest(string testName)
		{
		
			for ( int i=0; i < Count; i++ )
			{
				if ( this[i].Name.Equals(testName) )
				{
					return this[i].RunTest();
				}
			}

			throw new Exception(string.Format("Test '{0}' not found",testName));
		}

		/// <summary>
		/// An empty virtual hook; nothing in this class calls it.
		/// </summary>
		public virtual void Init()
		{
			
		}
		
		protected System.Collections.ArrayList MonitorTests
		{
			get { return _monitorTests; }
		}

		// IList Implementation
		public bool IsReadOnly
		{ 
			get { return MonitorTests.IsReadOnly; } 
		}

		object System.Collections.IList.this[int index]
		{
			get { return this[index]; }
			set { ArgumentValidation.CheckExpectedType(value,typeof(IMonitorTest),"value"); this[index] = value as IMonitorTest; }
		}
		
		public IMonitorTest this[int index]
		{
			get { return MonitorTests[index] as IMonitorTest; }
			set { MonitorTests[index] = value; }
		}

		/// <summary>
		/// Returns the first child whose Name matches exactly, or null when none does.
		/// </summary>
		public IMonitorTest this[string name]
		{
			get 
			{ 
				foreach ( IMonitorTest test in this )
				{
					if ( test.Name.Equals(name) )
						return test;
				}
				
				return null;
			}
		}

		public void RemoveAt(int index)
		{ MonitorTests.RemoveAt(index); }

		void System.Collections.IList.Insert(int index, object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorTest),"value"); Insert( index, value as IMonitorTest); }
		
		public void Insert(int index, IMonitorTest value)
		{ MonitorTests.Insert(index,value); }
		
		void System.Collections.IList.Remove(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorTest),"value"); Remove( value as IMonitorTest); }

		public void Remove(IMonitorTest value)
		{ MonitorTests.Remove(value); }

		/// <summary>
		/// This public overload checks the type first, so a non-IMonitorTest argument is rejected
		/// rather than reported as not contained.
		/// </summary>
		public bool Contains(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorTest),"value"); return Contains( value as IMonitorTest); }

		public bool Contains(IMonitorTest value)
		{ return MonitorTests.Contains(value); }

		/// <summary>
		/// Matches by the child's Name, not FullName, and returns true on the first match.
		/// </summary>
		public bool Contains(string testName)
		{	
			foreach ( IMonitorTest thisTest in this )
			{
				if ( thisTest.Name.Equals(testName))
				
				return true;
			}
			
			return false;
		}

		public void Clear()
		{ MonitorTests.Clear(); }

		int System.Collections.IList.IndexOf(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorTest),"value"); return IndexOf( value as IMonitorTest); }
	
		public int IndexOf(IMonitorTest value)
		{ return MonitorTests.IndexOf(value); }

		int System.Collections.IList.Add(object value)
		{ ArgumentValidation.CheckExpectedType(value,typeof(IMonitorTest),"value"); return Add( value as IMonitorTest); }
		
		public int Add(IMonitorTest value)
		{ return MonitorTests.Add(value); }
		
		public bool IsFixedSize
		{ get { return MonitorTests.IsFixedSize;} }

		// ICollection Implementation
		public bool IsSynchronized
		{ get { return MonitorTests.IsSynchronized; } }

		public int Count
		{ get { return MonitorTests.Count; } }

		public void CopyTo(Array array, int index)
		{ MonitorTests.CopyTo(array,index); }

		public object SyncRoot
		{ get { return MonitorTests.SyncRoot; } }

		// IEnumerable Implementation
		public System.Collections.IEnumerator GetEnumerator()
		{ return MonitorTests.GetEnumerator(); }
		
	}
}
