#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Enterprise.Resources;
#endregion

namespace Enterprise.Validation
{
	/// <summary>
	///	To use the ValidationHandler class from other namespaces you would write the follwoing code like this :
	///	
	///	using ( ValidationHandler handler = ValidationHandler.Start() ) 
	///	{
	///		handler.CheckForEmptyString( description, new ValidationHandler.VariableName( "_description" ), null );
	///	}
	///		
	///		
	/// </summary>
	[Serializable]
	public class ValidationHandler : IDisposable
	{
		#region Private Fields
		private List<ValidationError> _items;
		#endregion

		#region Constructors
		private ValidationHandler() 
		{
				_items = new List<ValidationError>();
		}
		#endregion

		#region Instance Methods
		/// <summary>
		/// Instantiates an instance of the Validation class used for processing exceptions.
		/// </summary>
		/// <returns>A Valdiation class instance.</returns>
		public static ValidationHandler Start()
		{
			return new ValidationHandler() ;
		}

		public void AddError( string key, string errorMessage)
		{
			ValidationError error = new ValidationError(key, errorMessage);

			if ( !_items.Contains(error) )
				_items.Add( error ) ;
		}

		public void AddError( string key, Exception exception )
		{
			ValidationError error = new ValidationError(key, exception.Message ) ;

			if ( !_items.Contains(error) )
				_items.Add( error ) ;

		}

		public IEnumerator<ValidationError> GetEnumerator() 
		{
			return (IEnumerator<ValidationError>)_items.GetEnumerator() ;
		}

		/// <summary>
		/// If validation error items have been added, will throw an error.
		/// </summary>
		public void Throw()
		{
			if ( _items.Count > 0 )
				throw new ValidationException( ObjectUtility.CloneObject( this ) ) ;
		}

		public int Count 
		{
			get { return _items.Count ; }
		}
		#endregion

		#region InerfaceMethods
		/// <summary>
		/// Throws a validation exception if any errors have been added.
		/// </summary>
		public void Dispose() { this.Throw() ; }
		#endregion

		#region Variable Check Methods
		/// <summary>
		/// Checks for variables that equal string.Empty
		/// </summary> 
		/// <param name="variable"></param>
		/// <param name="variableName"></param>
		public void CheckForEmptyString(string variable, VariableName variableName , string customMessage )
		{
			ArgumentValidation.CheckForNullReference( variableName, "variableName" );

			try 
			{
				this.CheckForNullReference(variable, variableName, customMessage ) ;

				if ( variable != null && variable.Length == 0 )
					throw new ArgumentException( (customMessage == null? Strings.EmptyString( variableName ) : customMessage )) ;	
			}
			catch (Exception ex ) 
			{ 
				AddError(variableName.ToString(), ex) ;
			}

		}

		/// <summary>
		/// Checks for instances that are null.
		/// </summary> 
		/// <param name="variable"></param>
		/// <param name="variableName"></param>
		public void CheckForNullReference(object variable, VariableName variableName, string customMessage ) 
		{ 
			if ( variableName == null ) 
				throw new ArgumentNullException( "variableName") ;

			try
			{
				if ( variable == null )
				{
					if ( customMessage == null ) 
						throw new ArgumentNullException( variableName.ToString() );
					else
						throw new ArgumentException( customMessage ) ;
				}
			}
			catch ( Exception ex ) 
			{
				AddError( variableName.ToString(), ex ) ;
			}
		}

		/// <summary>
		/// Checks to see if byte array is empty.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="variableName"></param>
		public void CheckForZeroBytes( byte[] bytes, VariableName variableName, string customMessage )
		{
			ArgumentValidation.CheckForNullReference( variableName, "variableName" ) ;

			try 
			{
				this.CheckForNullReference( bytes, variableName, customMessage ) ;

				if ( bytes != null && bytes.Length == 0 )
					throw new ArgumentException( (customMessage == null ? Strings.ByteArrayValueMustBeGreaterThanZeroBytes : customMessage), variableName.ToString()) ;
			}
			catch ( Exception ex ) 
			{
				AddError( variableName.ToString(), ex ) ;
			}
		}

		/// <summary>
		/// Checks to see if list has items and count is greater than 0.
		/// </summary>
		/// <param name="list"></param>
		public void CheckForEmptyList( ICollection<ValidationError> list, VariableName variableName, string customMessage ) 
		{
			ArgumentValidation.CheckForNullReference( variableName, "variableName" ) ;

			try
			{
				this.CheckForNullReference( list, variableName, customMessage ) ;

				if ( list != null && list.Count == 0 )
					throw new ArgumentException( (customMessage == null? Strings.ListitemCountMustBeGreaterThanZero( variableName ) : customMessage) ) ;
			}
			catch ( Exception ex )
			{ 
				AddError( variableName.ToString(), ex ) ;
			} 
		}
		
		/// <summary>
		/// Checks to see if the variable type matches the type expected.
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="type"></param>
		/// <param name="variableName"></param>
		public void CheckExpectedType( object variable, Type type, VariableName variableName, string customMessage ) 
		{
			ArgumentValidation.CheckForNullReference( variableName, "variableName" ) ;
			ArgumentValidation.CheckForNullReference( type, "type" );

			try
			{
				this.CheckForNullReference( variable, variableName, customMessage ) ;

				if ( variable != null && !type.IsAssignableFrom( variable.GetType() ) )
					throw new ArgumentException( (customMessage == null? Strings.UnexpectedType( variableName, type.FullName ) : customMessage )) ;
			}
			catch ( Exception ex ) 
			{ 
				AddError( variableName.ToString(), ex ) ;
			}
		}
		
		/// <summary>
		/// Checks if the variable is a valid enumeration member.
		/// </summary>
		/// <param name="enumType">The type of the enumeration.</param>
		/// <param name="variable">The value to evaluate.</param>
		/// <param name="variableName">The name of the variable to use in the exception message.</param>
		public void CheckEnumeration( Type enumType, object variable,	VariableName variableName, string customMessage ) 
		{
			ArgumentValidation.CheckForNullReference( variableName, "variableName" ) ;
			ArgumentValidation.CheckForNullReference( enumType, "enumType" );

			try
			{
				this.CheckForNullReference( variable, variableName, customMessage ) ;
				
				if ( variable != null && !Enum.IsDefined( enumType, variable ) ) 
					throw new ArgumentException( (customMessage == null ? Strings.EnumerationNotDefined( variable.ToString(), enumType.FullName ) : customMessage ), variableName.ToString()) ;
				else if ( variable == null )
					return ;
			}
			catch ( Exception ex)
			{ 
				AddError( variableName.ToString(), ex ) ; 
			}

		}

		/// <summary>
		/// Checks length of a string.
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="variableName"></param>
		/// <param name="maxLength"></param>
		public void CheckStringLength( string variable, VariableName variableName, int maxLength, string customMessage )
		{
			try 
			{
				this.CheckStringLength( variable, variableName, 0, maxLength, customMessage ) ;
			}
			catch ( Exception ex ) 
			{
				this.AddError( variableName.ToString(), ex ) ;
			}
		}

		/// <summary>
		/// Checks length of a string.
		/// </summary>
		/// <param name="variableName">The name of the variable being validated.</param>
		/// <param name="variable">The string instance to evaluate.</param>
		/// <param name="minLength">The min length of the string.</param>
		/// <param name="maxLength">The max allowable length of the string.</param>
		public void CheckStringLength( string variable, VariableName variableName, int minLength, int maxLength, string customMessage )
		{
			ArgumentValidation.CheckForNullReference( variableName, "variableName" ) ;

			try 
			{
				this.CheckForNullReference( variable, variableName, customMessage ) ;

				if ( variable != null && variable.Length < minLength ) 
					throw new ArgumentException( (customMessage == null? Strings.InvalidMinSize( variableName, minLength ) : customMessage )) ;

				if ( variable == null )
					return ;

				if ( variable.Length > maxLength )
					throw new ArgumentException( (customMessage == null? Strings.InvalidMaxSize( variableName, maxLength ) : customMessage)) ;
			}
			catch ( Exception ex ) 
			{
				this.AddError( variableName.ToString(), ex ) ;
			}
		}
		#endregion

		#region VariableName Class
		/// <summary>
		/// The name of a variable being validated.
		/// </summary>
		public sealed class VariableName
		{
			#region Private Fields stuff
			private string _name ;
			#endregion

			public VariableName( string name )
			{
				_name = name ;
			}

			public override string ToString()
			{
				return _name ;
			}
		}
		#endregion
	}
}
