/*
 * Carries one state item between a state provider and event handlers, and defines the exception
 * for expired state. A handler either reads the item with GetItemData, which sets the internal
 * Saved flag, or supplies one with SetItemData, which sets Loaded. Extra entries go into a lazily
 * created NewItems table, while GetItem reads through the provider's indexer. Dispose drops every
 * reference and empties that table.
 */
#region Using Directives
using System;
using System.Collections;
using Enterprise.StateManagement.Providers;
#endregion

namespace Enterprise.StateManagement
{
	#region StateEventArgs
	/// <summary>
	/// Argument wrapper class for the state provider related events.
	/// </summary>
	public class StateEventArgs : EventArgs, IDisposable
	{	
		#region Private Fields
		private object _item = null;
		private string _stateId = string.Empty;
		private string _itemKey = string.Empty;
		/// <summary>
		/// Stays empty for a null item; otherwise holds the runtime type's full name, e.g.
		/// "System.String".
		/// </summary>
		private string _itemTypeName = string.Empty;
		private StateProviderBase _provider = null;
		private bool _loaded = false;
		private bool _saved = false;
		private Hashtable _newItems = null;
		#endregion

		#region Constructors
		private StateEventArgs( StateProviderBase provider )
		{
			_provider = provider ;
		}
		
		internal StateEventArgs( StateProviderBase provider, string stateId, string itemKey, object item ) : this( provider ) 
		{
			_stateId = stateId ;
			_itemKey = itemKey ;

			if ( item != null )
				_itemTypeName = item.GetType().FullName ;

			_item = item ;
		}

		/// <summary>
		/// TypeName stays empty here even if SetItemData later supplies a value, since only the
		/// other constructor sets it.
		/// </summary>
		internal StateEventArgs( StateProviderBase provider, string stateId, string itemKey ) : 
			this( provider ) 
		{
			_stateId = stateId ;
			_itemKey = itemKey ;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the state provider.
		/// </summary>
		private StateProviderBase Provider
		{
			get { return _provider; }
		}
	
		public string StateId
		{
			get { return _stateId; }
		}

		public string Key
		{
			get { return _itemKey; }
		}
		
		public string TypeName
		{
			get	{ return _itemTypeName; }
		}

		#endregion
	
		#region Methods
		public object GetItemData()
		{
			// Reading the item sets Saved, not Loaded.
			_saved = true ;

			return _item ;
		}
		
		public void SetItemData( object value )
		{
			_item = value ;
			_loaded = true ;
		}

		public void AddItem( string key, object value )
		{
			// A repeated key overwrites the earlier value instead of throwing.
			this.NewItems[key] = value ;
		}

		public object GetItem( string key )
		{
			// Reads from the provider, not NewItems, so values from AddItem are not returned here;
			// fails after Dispose nulls _provider.
			return _provider[key] ;
		}
		#endregion

		#region Internal Methods
		internal Hashtable NewItems
		{
			get 
			{
				if ( _newItems == null )
					_newItems = new Hashtable();
				return _newItems;
			}
		}

		internal bool Loaded
		{
			get { return _loaded ; }
		}

		internal bool Saved
		{
			get { return _saved ; }
		}
		#endregion

		#region Dispose Methods

		public void Dispose()
		{
			_stateId	= null;
			_itemKey	= null;
			_itemTypeName = null;
			_item = null;
			_provider	= null;
			
			// Emptied before release, so any caller still holding the NewItems table sees it
			// empty.
			if ( _newItems != null )
				_newItems.Clear() ;
			
			_newItems = null ;
		}

		#endregion
	}
	#endregion

	#region StateExpiredException
	/// <summary>
	///	Occurs when state has expired.
	/// </summary>
	[Serializable]
	public sealed class StateExpiredException : Exception
	{
		#region Constructors
		/// <summary>
		/// The default message comes from the resource strings.
		/// </summary>
		public StateExpiredException() : base( Resources.Strings.StateHasExpired ){}

		public StateExpiredException( string msg ) : base( msg ) {}

		public StateExpiredException(string msg, Exception innerException) : base ( msg, innerException ) {}
		#endregion

		#region Private Constructors
		/// <summary>
		/// Lets the serializer rebuild the exception when it is deserialized.
		/// </summary>
		private StateExpiredException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base( info, context ) {}
		#endregion
	}
	#endregion
}
