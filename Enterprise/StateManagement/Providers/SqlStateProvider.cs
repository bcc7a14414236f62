#region Using Directives
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
#endregion

namespace Enterprise.StateManagement.Providers
{
	/// <summary>
	/// SQL-Server implementation of the state provider object.
	/// </summary>
	public class SqlStateProvider : StateProviderBase
	{
		#region Private Fields
		private SqlConnection _conn = null ;
		private SqlTransaction _trans = null ;
		private string _connectionString ;
		#endregion

		#region Constructors
		/// <summary>
		/// Instantiate a new isnatce of the SqlStateProvider object.
		/// </summary>
		/// <param name="stateId">The identifier of the unique state.</param>
		/// <param name="connectionString">The connection to the sql server.</param>
		public SqlStateProvider( string stateId, string connectionString ) : base ( stateId ) { _connectionString = connectionString ; Initialize() ; }

		/// <summary>
		/// Instantiate a new isnatce of the SqlStateProvider object.
		/// </summary>
		/// <param name="stateId">The identifier of the unique state.</param>
		/// <param name="timeout">The expiration of the item in minutes.</param>
		/// <param name="connectionString">The connection to the sql server</param>
		public SqlStateProvider( string stateId, int timeout, string connectionString ) : base( stateId, timeout ) { _connectionString = connectionString ; Initialize() ; }
		#endregion
		
		#region Private Properites
		private SqlConnection Connection
		{
			get	{ return _conn ; }
		}

		private SqlTransaction Transaction
		{
			get { if ( _trans == null ) _trans = _conn.BeginTransaction() ; return _trans ; }
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Initialize the sql connection to use.
		/// </summary>
		protected override void OnInit() 
		{ 
			_conn = new SqlConnection( _connectionString ) ;
			_conn.Open() ;
		}

		/// <summary>
		/// Add a new Session row to the database.
		/// </summary>
		protected override void OnStart()
		{
			// Create a session to use for operations.
			using ( SqlCommand cmd = new SqlCommand("StateSessions_Start", this.Connection) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramSessionId	= new SqlParameter("@SessionId", SqlDbType.Char, 32) ;
				SqlParameter paramTimeout	= new SqlParameter("@timeout", SqlDbType.Int ) ;

				paramSessionId.Value	= this.StateId ; 
				paramTimeout.Value		= this.Timeout ;
				
				cmd.Parameters.Add( paramSessionId  ) ;
				cmd.Parameters.Add( paramTimeout ) ;
			    cmd.ExecuteNonQuery() ;
			}
		}

		/// <summary>
		/// Clean up the sql connection.
		/// </summary>
		protected override void OnDispose()  
		{ 
			if ( _trans != null )
				_trans.Commit() ;

			if ( _conn != null )
				_conn.Dispose() ;
			
			_conn = null ;
			_connectionString = null;
		}

		/// <summary>
		/// Safely rollback the transaction if an error has occurred.
		/// </summary>
		/// <param name="ex"></param>
		protected override void OnError( Exception ex ) 
		{
			// Rollback on TxDb
			if ( _trans != null )
				_trans.Rollback() ;

			_trans = null ;
		}

		/// <summary>
		/// Populate in memory cache with item keys.
		/// </summary>
		protected override void OnGetStateKeys()
		{
			using ( SqlCommand cmd = new SqlCommand("StateSessions_LoadKeys", this.Connection) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramSessionId = new SqlParameter("@SessionId", SqlDbType.Char, 32) ;
				paramSessionId.Value = this.StateId ;

				cmd.Parameters.Add( paramSessionId ) ;
				using ( SqlDataReader reader = cmd.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						int id = reader.GetInt32( 0 ) ;
						string key = reader.GetString( 1 ) ;
						 
						this.AddStateKey( id, key ) ;
					}
				}
			}
		}

		/// <summary>
		/// Determines if the state has been stored.
		/// </summary>
		/// <returns></returns>
		protected override bool OnCheckIfStateExists()
		{
			using ( SqlCommand cmd = new SqlCommand("StateSessions_Exists", this.Connection) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramSessionId	= new SqlParameter("@SessionId", SqlDbType.Char, 32) ;
				paramSessionId.Value = this.StateId ;
				
				cmd.Parameters.Add( paramSessionId ) ;
				object obj = cmd.ExecuteScalar() ;
				
				if ( obj != null )
					return Convert.ToInt32( obj ) > 0 ;

				return false ;
			}
		}

		#region Key I/O
		/// <summary>
		/// Deletes the item row of the state from the database.
		/// </summary>
		/// <param name="lockId"></param>
		/// <param name="key"></param>
		protected override void OnDeleteItem( object lockId, string key ) 
		{
			using ( SqlCommand cmd = new SqlCommand("StateSessions_DeleteKey", this.Transaction.Connection, this.Transaction ) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramSessionId = new SqlParameter("@SessionId", SqlDbType.Char, 32 );
				SqlParameter paramKey = new SqlParameter("@Key", SqlDbType.VarChar, 1024 ) ;

				paramSessionId.Value = this.StateId ;
				paramKey.Value = key ; 

				cmd.Parameters.Add( paramSessionId ) ;
				cmd.Parameters.Add( paramKey ) ;

				cmd.ExecuteNonQuery() ;
			}
		}

		/// <summary>
		/// Sql does not use any sort of lock id. The id being passed is the unique id of the row being returned that represents the state item.
		/// </summary>
		/// <param name="lockId"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		protected override byte[] OnLoadItem( object lockId, string key ) 
		{
			// Create default binary array.
			byte[] itemData = new byte[0] ; 
			
			using ( SqlCommand cmd = new SqlCommand("StateSessions_GetValue", this.Connection, _trans) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramId	= new SqlParameter("@Id", SqlDbType.Int ) ;
				SqlParameter paramValue = new SqlParameter("@value", SqlDbType.VarBinary, 7000 ) ;

				paramValue.Direction = ParameterDirection.Output;
				
				paramId.Value = lockId ;
				
				cmd.Parameters.Add( paramId ) ;
				cmd.Parameters.Add( paramValue ) ;
				
				using ( SqlDataReader reader = cmd.ExecuteReader() )
				{
					if ( reader.Read() )
					{
						itemData = reader.GetSqlBinary(0).Value ;
					}
				}

				if ( itemData.Length == 0 )
					itemData = paramValue.Value as byte[] ;
			
			}

			return itemData ;
		}

		/// <summary>
		/// Add/Updates the state row in the database.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="itemData"></param>
		protected override void OnSaveItem( object lockId, string key, byte[] itemData ) 
		{
			bool isLongItem = itemData.Length > 7000 ;

			if ( lockId == null )
				lockId = -1 ;
			
			using ( SqlCommand cmd = new SqlCommand( ( isLongItem ? "StateSessions_SaveLong" : "StateSessions_SaveShort" ) , this.Transaction.Connection, this.Transaction ) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramSessionId = new SqlParameter("@SessionId", SqlDbType.Char, 32);
				SqlParameter paramKey = new SqlParameter("@Key", SqlDbType.VarChar, 700 ) ;
				SqlParameter paramKeyId = new SqlParameter("@KeyId", SqlDbType.Int ) ; 
				SqlParameter paramValue = null ;
				
				if ( isLongItem )
					paramValue = new SqlParameter("@Value", SqlDbType.Image) ;
				else
					paramValue = new SqlParameter("@Value", SqlDbType.VarBinary, 7000 ) ;

				SqlParameter paramLength = new SqlParameter("@Length", SqlDbType.Int ) ;

				paramSessionId.Value = this.StateId ;
				paramKey.Value = key ;
				paramKeyId.Value = lockId ;
				paramLength.Value = itemData.Length ; 
				paramValue.Value = itemData ; 

				cmd.Parameters.Add( paramSessionId ) ;
				cmd.Parameters.Add( paramKey ) ;
				cmd.Parameters.Add( paramKeyId ) ;
				cmd.Parameters.Add( paramValue ) ;
				cmd.Parameters.Add( paramLength ) ;

				cmd.ExecuteNonQuery() ;
			}
		}
		#endregion

		/// <summary>
		/// Drops all the sessions rows in the database for the given state.
		/// </summary>
		protected override void OnDeleteState()
		{
			using ( SqlCommand cmd = new SqlCommand("StateSessions_DeleteSession", _conn, _trans ) )
			{
				cmd.CommandType = CommandType.StoredProcedure ;

				SqlParameter paramSessionId = new SqlParameter("@SessionId", SqlDbType.Char, 32);
				paramSessionId.Value = this.StateId ;

				cmd.Parameters.Add( paramSessionId ) ;

				cmd.ExecuteNonQuery();
			}
		}
		#endregion
	}
}
