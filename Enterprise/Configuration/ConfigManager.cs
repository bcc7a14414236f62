using System.Configuration;
using Enterprise.Resources;

namespace Enterprise.Configuration
{
	// class: ApplicationSettings	-----------------------------
	/// <summary>
	///	Provides access to Application settings with token replacement
	/// </summary>
	public class ApplicationSettings
	{
    internal ApplicationSettings()
    {
    }

		// properties -----------------------------------------
    public string this[ string name ]
    {
      get
      {
        string value = ConfigurationManager.AppSettings[ name ];
        if ( value != null && value.Length > 0 )
          value = EnvVarsConfigurationSectionHandler.ReplaceString( value ); 
        return value;
      }
    }
	}//end: ApplicationSettings

	// class: ConfigManager	---------------------------------
	/// <summary>
	///	Provides access to Enterprise.Configuration functionality
  /// 
  /// GetSection - wrapper to standard .Net ConfigurationManager
	/// </summary>
	public static class ConfigManager
	{
		static private ApplicationSettings _appSettings;
    public static ApplicationSettings AppSettings
    {
			get
      {
				if( _appSettings == null )
          _appSettings = new ApplicationSettings();
				return _appSettings;
			}
		}

    public static object GetSection( string sectionName )
    {
      return ConfigurationManager.GetSection( sectionName );
    }
	}
}
