using System;
using System.Resources;
using Enterprise;


namespace Enterprise.Resources
{
	/// <summary>
	/// Strongly-typed resource class. This class reads localized resources in a typesafe manner.
	/// </summary>
	[System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Strings
	{

		private static System.Resources.ResourceManager _ResourceManager;
		private Strings()
		{
		}

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		private static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((_ResourceManager == null))
				{
					System.Resources.ResourceManager localized = new System.Resources.ResourceManager("Enterprise.Resources.Strings", typeof(Strings).Assembly);
					_ResourceManager = localized;
				}
				return _ResourceManager;
			}
		}

		/// <summary>
		/// Array values must be greater than zero bytes in size.
		/// </summary>
		public static string ByteArrayValueMustBeGreaterThanZeroBytes
		{
			get
			{
				return GetString("ByteArrayValueMustBeGreaterThanZeroBytes");
			}
		}

		/// <summary>
		/// Indicates a failed business rule after a sql command (often null value on practice).
		/// </summary>
		public static string DataIntegrityException
		{
			get
			{
				return GetString("DataIntegrityException");
			}
		}

		/// <summary>
		/// Unable to flush PerformanceMonitorContext.
		/// </summary>
		public static string FlushOnlyForRootTimer
		{
			get
			{
				return GetString("FlushOnlyForRootTimer");
			}
		}

		/// <summary>
		/// Unable to instantiate CurrentPerfMonContext, current performance context is not valid.
		/// </summary>
		public static string InvalidCurrentPerfMonContext
		{
			get
			{
				return GetString("InvalidCurrentPerfMonContext");
			}
		}

		/// <summary>
		/// Log4Net Configuration File not found. [{0}]
		/// </summary>
		public static string Log4NetFileNotFound
		{
			get
			{
				return GetString("Log4NetFileNotFound");
			}
		}

		/// <summary>
		/// State has expired. Expected expiration: {0}. Current date/time: {1}.
		/// </summary>
		public static string StateHasExpired
		{
			get
			{
				return GetString("StateHasExpired");
			}
		}

		/// <summary>
		/// Unable to get instance of PerformanceMonitor for thread {0}.
		/// </summary>
		public static string UnableToGetPerformanceTimerForThread
		{
			get
			{
				return GetString("UnableToGetPerformanceTimerForThread");
			}
		}

		/// <summary>
		/// Unable to load PerformanceMonitor configuration settings.
		/// </summary>
		public static string UnableToLoadPerfMonConfig
		{
			get
			{
				return GetString("UnableToLoadPerfMonConfig");
			}
		}

		/// <summary>
		/// Returns the formatted resource string for the specified resource ID, and using the 
		/// current default culture.
		/// </summary>
		public static string GetString(string resourceId)
		{
			string s = ResourceManager.GetString(resourceId);
			if ((s == null))
				throw new ArgumentException(string.Format("Resource string '{0}' not found.", resourceId));
			return s;
		}

		/// <summary>
		/// Returns the formatted resource string for the specified resource ID, and using the 
		/// current default culture. This method also formats the string with the specified args.
		/// </summary>
		public static string GetString(string resourceId, object[] args)
		{
			string s = ResourceManager.GetString(resourceId);
			if ((s == null))
				throw new ArgumentException(string.Format("Resource string '{0}' not found.", resourceId));
			return string.Format(s, args);
		}


		/// <summary>
		/// {0} cannot be empty. Please provide a value for {0}.
		/// </summary>
		public static string EmptyString(object arg0)
		{
			return GetString("EmptyString", new object[] {
 arg0});
		}

		/// <summary>
		/// The value {0} in enumeration {1} is not defined.
		/// </summary>
		public static string EnumerationNotDefined(object arg0, object arg1)
		{
			return GetString("EnumerationNotDefined", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Error parsing Xml data for object {0}.
		/// </summary>
		public static string ErrorParsingXmlForObject(object arg0)
		{
			return GetString("ErrorParsingXmlForObject", new object[] {
 arg0});
		}

		/// <summary>
		/// Unable to flush PerformanceMonitorContext {0}. Method Flush() can only be called by root PerformanceMonitorContext.
		/// </summary>
		public static string FlushOnlyForRootContext(object arg0)
		{
			return GetString("FlushOnlyForRootContext", new object[] {
 arg0});
		}

		/// <summary>
		/// Invalid MaxSize {0} in Configuration Section {1}. MaxSize is not valid.
		/// </summary>
		public static string InvalidMaxSize(object arg0, object arg1)
		{
			return GetString("InvalidMaxSize", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Invalid MinSize {0} in Configuration section {1}. MinSize is not valid.
		/// </summary>
		public static string InvalidMinSize(object arg0, object arg1)
		{
			return GetString("InvalidMinSize", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Invalid MinValue {0} in Configuration section {1}. MinValue is not valid.
		/// </summary>
		public static string InvalidMinValue(object arg0, object arg1)
		{
			return GetString("InvalidMinValue", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Invalid name {0} found in ConfigurationSectionHandler. Name attribute doesn't exists or is empty!.
		/// </summary>
		public static string InvalidNullNameArgument(object arg0)
		{
			return GetString("InvalidNullNameArgument", new object[] {
 arg0});
		}

		/// <summary>
		/// Invalid value {0} in Configuration section {1}. Value is not valid.
		/// </summary>
		public static string InvalidValue(object arg0, object arg1)
		{
			return GetString("InvalidValue", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Listitem count must be greater than zero. Current listitem count size: {0}
		/// </summary>
		public static string ListitemCountMustBeGreaterThanZero(object arg0)
		{
			return GetString("ListitemCountMustBeGreaterThanZero", new object[] {
 arg0});
		}

		/// <summary>
		/// Method {0} not supported when type is {1}.
		/// </summary>
		public static string MethodNotSupported(object arg0, object arg1)
		{
			return GetString("MethodNotSupported", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Attribute MinValue does not contain valid min value {0}. 
		/// </summary>
		public static string MinValueAttributeIsInvalid(object arg0)
		{
			return GetString("MinValueAttributeIsInvalid", new object[] {
 arg0});
		}

		/// <summary>
		/// Missing required value {0}.
		/// </summary>
		public static string MissingRequireValue(object arg0)
		{
			return GetString("MissingRequireValue", new object[] {
 arg0});
		}

		/// <summary>
		/// Attribute Required does not contain valid boolean value {0}. 
		/// </summary>
		public static string RequiredAttributeIsNotValid(object arg0)
		{
			return GetString("RequiredAttributeIsNotValid", new object[] {
 arg0});
		}

		/// <summary>
		/// Resource string not found [{0}].
		/// </summary>
		public static string ResourceStringNotFound(object arg0)
		{
			return GetString("ResourceStringNotFound", new object[] {
 arg0});
		}

		/// <summary>
		/// {0}.{1} - {2}: {3} ({4})
		/// </summary>
		public static string ShowMessage(object arg0, object arg1, object arg2, object arg3, object arg4)
		{
			return GetString("ShowMessage", new object[] {
 arg0,
 arg1,
 arg2,
 arg3,
 arg4});
		}

		/// <summary>
		/// {0}.{1} - {2}: {3} ({4}) {5}
		/// </summary>
		public static string ShowMessageWithTime(object arg0, object arg1, object arg2, object arg3, object arg4, object arg5)
		{
			return GetString("ShowMessageWithTime", new object[] {
 arg0,
 arg1,
 arg2,
 arg3,
 arg4,
 arg5});
		}

		/// <summary>
		/// Exiting: {0}.{1}(), Parameter {2}, Line# {3}, Thread: {4}, {5}
		/// </summary>
		public static string TraceEnded(object arg0, object arg1, object arg2, object arg3, object arg4, object arg5)
		{
			return GetString("TraceEnded", new object[] {
 arg0,
 arg1,
 arg2,
 arg3,
 arg4,
 arg5});
		}

		/// <summary>
		/// Entering: {0}.{1}(), Parameter {2}, Line# {3}, Thread: {4}, {5}
		/// </summary>
		public static string TraceStart(object arg0, object arg1, object arg2, object arg3, object arg4, object arg5)
		{
			return GetString("TraceStart", new object[] {
 arg0,
 arg1,
 arg2,
 arg3,
 arg4,
 arg5});
		}

		/// <summary>
		/// Unable to create PerformanceMonitor Record. PerformanceMonitorSection.CurrentAppRecord is null.
		/// </summary>
		public static string UnableToCreatePerformanceTimer(object arg0)
		{
			return GetString("UnableToCreatePerformanceTimer", new object[] {
 arg0});
		}

		/// <summary>
		/// Unable to load Configuration Section {0}.
		/// </summary>
		public static string UnableToLoadConfigurationSection(object arg0)
		{
			return GetString("UnableToLoadConfigurationSection", new object[] {
 arg0});
		}

		/// <summary>
		/// Unexpected type. Method {0}() cannot handle object of type {1}.
		/// </summary>
		public static string UnexpectedType(object arg0, object arg1)
		{
			return GetString("UnexpectedType", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Found a new unknown attribute into configuration node {0} with value {1}.
		/// </summary>
		public static string UnknownAttribute(object arg0, object arg1)
		{
			return GetString("UnknownAttribute", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Found a new unknown element into configuration node {0} with name {1}.
		/// </summary>
		public static string UnknownElement(object arg0, object arg1)
		{
			return GetString("UnknownElement", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Unknown node detected {0} name {1}. Was unable to create ContextProperty.
		/// </summary>
		public static string UnknownNode(object arg0, object arg1)
		{
			return GetString("UnknownNode", new object[] {
 arg0,
 arg1});
		}

		/// <summary>
		/// Configuration section setup: {0}, but no definitions for it. A performance monitor context was defined with section name {0}, but no ContextPropertySection object found for section {0}.
		/// </summary>
		public static string UnreferencedObject(object arg0, object arg1)
		{
			return GetString("UnreferencedObject", new object[] {
 arg0,
 arg1});
		}
	}
}
