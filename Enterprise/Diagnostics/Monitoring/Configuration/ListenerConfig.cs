/*
 * Reads the Monitoring configuration section into a MonitoringDTO through an XmlSerializer-based
 * section handler, then hands out lazily cached parts of it through static MonitoringSettings
 * methods: listener settings, result managers, notification managers, result profiles, the test
 * manager and run profiles. Result profiles are checked and indexed by name the first time a
 * location asks for them, and the per-location tables are built under a lock. Group helpers build
 * test groups from DTOs and push notification, result profile and owner values down from each
 * group to its children. MonitorTestGroupCollection is a typed IList over an ArrayList.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Configuration;
using Enterprise.Validation;
using Enterprise.Configuration;
using Enterprise.Resources;
using Enterprise.Diagnostics.Monitoring.Configuration;

namespace Enterprise.Diagnostics.Monitoring.Configuration
{
  // class: ListenerConfig ---------------------------------
  public class ListenerConfig
  {
    [XmlAttribute("port")]
    public int Port = 9000;

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to build this type.
    /// </summary>
    public ListenerConfig()
    {
    }
	}//end: ListenerConfig

  // section handler --------------------------------------------

  public class MonitoringConfigurationSectionHandler : ConfigurationSectionHandler
  {
    /// <summary>
    /// Passes the section name to the base handler; it matches the name GetMonitoringConfig reads.
    /// </summary>
    public MonitoringConfigurationSectionHandler()
      : base("Monitoring")
    {
    }
    protected override Type DataType
    {
      get
      {
        return typeof(MonitoringDTO);
      }
    }
    // section handling
    protected override object CreateInstance( System.Xml.XmlElement e, Type configType )
    {
      // The serializer is always built for MonitoringDTO, so the element must deserialize as that
      // root type or Deserialize throws; the configType argument plays no part here.
      System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer( typeof( MonitoringDTO ) );
      return serializer.Deserialize( new System.Xml.XmlNodeReader( e ) ) as MonitoringDTO;
    }
  }

  // class: MonitoringSettings --------------------------
  public class MonitoringSettings
  {
    #region Constructors
    /// <summary>
    /// Every member is static, so an instance holds no state.
    /// </summary>
    public MonitoringSettings()
    {
    }
    #endregion Constructors

    #region Static Methods

    /// <summary>
    /// Depth-first search that tests the given group itself first, then recurses into each member
    /// that is itself a group, returning the first match by full name or null when none is found.
    /// The compare is exact and case-sensitive.
    /// </summary>
    private static IMonitorTestGroup GetTestGroup( string groupFullName, IMonitorTestGroup parentGroup )
    {
      if ( parentGroup.FullName.Equals( groupFullName ) )
        return parentGroup;

      foreach( IMonitorTest test in parentGroup )
      {
        // is this the group being searched for ?
        IMonitorTestGroup group = test as IMonitorTestGroup;
        if ( group != null )
        {
          IMonitorTestGroup foundGroup = GetTestGroup( groupFullName, group );
          if ( foundGroup != null )
            return foundGroup;
        }
      }

      return null;
    }

    /// <summary>
    /// Same walk as GetTestGroup, but it only reports whether a group with that full name exists
    /// anywhere in the tree.
    /// </summary>
    private static bool DoesTestGroupExist( string groupFullName, IMonitorTestGroup group )
    {
      if ( group.FullName.Equals( groupFullName ) )
        return true;

      foreach( IMonitorTest test in group )
      {
        // is this the group being searched for ?
        IMonitorTestGroup childGroup = test as IMonitorTestGroup;
        if ( childGroup != null && DoesTestGroupExist( groupFullName, childGroup ) )
          return true;
      }

      return false;
    }

    /// <summary>
    /// Looks only at the direct members of the group, not at subgroups, and compares names exactly.
    /// The match goes through ObjectUtility.CloneObject before it is returned. If no name matches,
    /// it throws with both the test and group names in the message.
    /// </summary>
    public static IMonitorTest GetTest( IMonitorTestGroup testGroup, string testName )
    {
      foreach( IMonitorTest test in testGroup )
      {
        if ( test.Name.Equals( testName ) )
          return ObjectUtility.CloneObject<IMonitorTest>( test );
      }
      throw new Exception( "MonitorTest not found: |" + testName + "| in group |" + testGroup.Name + "|" );
    }
    #endregion Static Methods

    #region Job Control

    private static MonitoringDTO _monitoringConfig = null;
    /// <summary>
    /// The first successful call reads the section and caches it, so later calls never read the
    /// configuration again. A cast to MonitoringDTO throws if the section returns some other type.
    /// </summary>
    public static MonitoringDTO GetMonitoringConfig()
    {
      if ( _monitoringConfig == null )
      {
        _monitoringConfig = (MonitoringDTO)ConfigurationManager.GetSection( "Monitoring" );
        if ( _monitoringConfig == null )
          throw new Exception( "Missing Monitoring configuration, or there was a problem with the configuration" );
      }
      return _monitoringConfig;
    }

    public static ListenerConfig GetListenerConfig()
    {
      return GetMonitoringConfig().Listener;
    }
    #endregion Job Control

    #region Result Mgr config

    private static ResultManagerConfig _defaultResultManagerConfig = null;
    /// <summary>
    /// Caches the first entry of ResultManagers as the default; indexing throws if that array is
    /// empty.
    /// </summary>
    public static ResultManagerConfig GetResultManagerConfig()
    {
      if ( _defaultResultManagerConfig == null )
        _defaultResultManagerConfig = GetMonitoringConfig().ResultManagers[ 0 ];
      return _defaultResultManagerConfig;
    }

    /// <summary>
    /// Matches the enum member's name against each Location string exactly, including case, and
    /// returns the first match or null.
    /// </summary>
    public static ResultManagerConfig GetResultManagerConfig( ResultManagerLocationEnum location )
    {
      foreach( ResultManagerConfig config in GetMonitoringConfig().ResultManagers )
      {
        if ( location.ToString().Equals( config.Location ) )
          return config;
      }
      return null;
    }

    /// <summary>
    /// Find the proper Location for this Monitor
    /// </summary>
    public static ResultManagerLocationEnum GetResultManagerLocation()
    {
      // The default is the first result manager, so its Location decides the answer; an empty or
      // missing Location gives Local.
      ResultManagerConfig config = GetResultManagerConfig();
      if ( config == null || config.Location == null || config.Location.Length == 0 )
        return ResultManagerLocationEnum.Local;

      // Enum.Parse is case-sensitive here and throws on a name that is not a
      // ResultManagerLocationEnum member.
      return (ResultManagerLocationEnum)Enum.Parse( typeof( ResultManagerLocationEnum ), config.Location );
    }

    /// <summary>
    /// Find the notification manager configured for the given Location
    /// </summary>
    public static NotificationManagerConfig GetNotificationManagerConfig( ResultManagerLocationEnum location )
    {
      // Returns null when the location has no result manager or that manager has no notification
      // manager.
      ResultManagerConfig resultManagerConfig = GetResultManagerConfig( location );
      if ( resultManagerConfig == null || resultManagerConfig.NotificationManager == null )
        return null;

      return resultManagerConfig.NotificationManager;
    }

    private static object _resultProfileConfigsMutext = new object();
    private static Hashtable _resultProfileConfigs = null;
    /// <summary>
    /// Cache of result-profile tables keyed by location, filled once per location by
    /// GetResultProfileConfig. Hashtable allows many readers alongside one writer, which the
    /// unlocked first read depends on.
    /// </summary>
    private static Hashtable _resultProfileConfigsByLocation = new Hashtable();
    public static ResultProfileConfig GetResultProfileConfig( ResultManagerLocationEnum location, IMonitorResult result )
    {
      // ensure that we have instances of all the config's we need
      Hashtable profiles = _resultProfileConfigsByLocation[ location ] as Hashtable;
      // Double-checked locking: the second lookup inside the lock stops two threads that both
      // missed from building the same location's table twice.
      if ( profiles == null )
      {
        lock( _resultProfileConfigsMutext )
        {
          profiles = _resultProfileConfigsByLocation[ location ] as Hashtable;
          if ( profiles == null )
          {
            ResultManagerConfig resultManagerConfig = GetResultManagerConfig( location );
            // When the location has no result manager or no notification manager, nothing is
            // cached, so a later call tries again.
            if ( resultManagerConfig == null || resultManagerConfig.NotificationManager == null )
              return null;
            SetupResultProfileConfigs( resultManagerConfig.ResultProfiles );
            // SetupResultProfileConfigs leaves its new table in the shared _resultProfileConfigs
            // field; it is read back at once while still under the lock, before another location
            // can replace it.
            profiles = _resultProfileConfigs;
            _resultProfileConfigsByLocation[ location ] = profiles;
          }
        }
      }

      // now that we have the instances, get the one that we need
      if ( profiles.ContainsKey( result.ResultProfile ) )
        return profiles[ result.ResultProfile ] as ResultProfileConfig;
      // Any result whose profile name is not in the table falls back to the entry stored under
      // "default", which is the first profile in configuration order.
      return profiles[ "default" ] as ResultProfileConfig;
    }
    private static void SetupResultProfileConfigs( ResultProfileConfig[] configs )
    {
      // A fresh table per call, so each location gets its own index even when the same profile
      // objects appear in it.
      Hashtable resultProfilesTable = new Hashtable();
      foreach( ResultProfileConfig resultProfileConfig in configs )
      {
        // Each profile is validated as it is added; the first invalid profile throws and the table
        // is not published.
        SetupResultProfileConfig( resultProfilesTable, resultProfileConfig );
      }

      // set global variable with all configs
      _resultProfileConfigs = resultProfilesTable;
    }
    
    private static void SetupResultProfileConfig( Hashtable configs, ResultProfileConfig config )
    {
      // Gives every state a link back to its owning collection before the rest of setup.
      foreach( StateConfig state in config.States.States )
        state.States = config.States;

      // setup ResultProfileConfig TimeSpan's
      config.FailInconclusivesAfterTimeSpan = TimeSpan.Parse( config.FailInconclusivesAfter );

      // setup StateConfigCollection TimeSpan's
      foreach( StateConfig state in config.States.States )
      {
        // TimeSpan.Parse throws on a malformed After string, as it does for FailInconclusivesAfter
        // above.
        state.AfterTimeSpan = TimeSpan.Parse( state.After );
      }

      // we should now have 2 or more states
      // 1st - State 0 is Successful state
      if ( config.States.States.Length < 2 )
        throw new Exception( Exceptions.InvalidFirstStates );

      // explicitly set Success state
      config.States.SuccessState = config.States.States[ 0 ];

      // State 0 must have Success run status; it is then renamed "OK" whatever name the
      // configuration gave it.
      if ( config.States.SuccessState.RunStatus != RunStatusEnum.Success )
        throw new Exception( Exceptions.InvalidFirstStates );
      config.States.SuccessState.Name = "OK";


      // 2nd - State 1..n are the Failed states (ensure that we have alteast 1 failed state)
      if ( config.States.States[ 1 ].RunStatus != RunStatusEnum.Failure )
        throw new Exception( Exceptions.InvalidFirstStates );
      // The failure states are States[1..n]. For example, with 4 states size is 3 and
      // FailureStates holds States[1], States[2] and States[3], the same objects, not copies.
      int size = config.States.States.Length - 1;
      config.States.FailureStates = new StateConfig[ size ];
      Array.Copy( config.States.States, 1, config.States.FailureStates, 0, size );
      // The first failure state is always renamed "Failed", so only the later ones are checked for
      // a name below.
      config.States.FailureStates[ 0 ].Name = "Failed";
      // Each failure state after the first needs a non-empty name and a non-zero After interval;
      // the index in the error is its position within FailureStates.
      for( int i = 1; i < config.States.FailureStates.Length; i++ )
      {
        StateConfig state = config.States.FailureStates[ i ];
        if ( state.Name == null || state.Name.Length == 0 )
          throw new Exception( Exceptions.InvalidFailureState( i ) );
        // A zero interval, such as an After of "00:00:00", is rejected here.
        if ( state.AfterTimeSpan == new System.TimeSpan( 0 ) )
          throw new Exception( Exceptions.InvalidFailureState( i ) );
      }

      // the first profile is also the default
      if ( configs.Count == 0 )
        configs[ "default" ] = config;

      // set instance
      configs[ config.Name ] = config;
    }

    #endregion Result Mgr config

    #region Test Mgr

    /// <summary>
    /// Cached on first use like the other section parts; later calls return the same TestManager
    /// object.
    /// </summary>
    private static TestManagerConfig _testManagerConfig = null;
    public static TestManagerConfig GetTestManagerConfig()
    {
      if ( _testManagerConfig == null )
        _testManagerConfig = GetMonitoringConfig().TestManager;
      return _testManagerConfig;
    }
    #endregion Test Mgr

    #region RunProfiles

    private static RunProfile _alwaysProfile = null;
    /// <summary>
    /// Built once on demand with only its name set, so every other setting keeps the RunProfile
    /// defaults.
    /// </summary>
    private static RunProfile AlwaysProfile
    {
      get
      {
        if ( _alwaysProfile == null )
        {
          _alwaysProfile = new RunProfile();
          _alwaysProfile.Name = "Always";
        }
        return _alwaysProfile;
      }
    }

    /// <summary>
    /// Matches names without regard to case. Profiles declared in configuration are searched first,
    /// so a declared "Always" profile wins over the built-in one. Any other unknown name throws.
    /// </summary>
    public static RunProfile GetRunProfile( string profileName )
    {
      // search what's declared in configuration file
      foreach( RunProfile profile in MonitoringSettings.GetTestManagerConfig().Profiles )
      {
        if ( profileName.ToLower().Equals( profile.Name.ToLower() ) )
          return profile;
      }

      // always a fallback
      if ( profileName.ToLower().Equals( "always" ) )
        return AlwaysProfile;

      throw new Exception( String.Format( "RunProfile with name {0} not found", profileName ) );
    }

    #endregion RunProfiles

    #region Helpers

    /// <summary>
    /// Takes one of two paths. When both Assembly and Class are set, MonitorTestFactory builds the
    /// whole group and any error is wrapped with the assembly name. Otherwise the group is built
    /// from the configuration entry: each test comes from the factory and is tagged with the
    /// group's name, and each subgroup is built by recursion and added after the group's own tests.
    /// </summary>
    private static IMonitorTestGroup SetupGroupFromDTO( MonitorTestGroupCollection collection, MonitorTestGroupDTO groupDTO, IMonitorTestGroup parentGroup )
    {
      IMonitorTestGroup setupGroup;
      if ( groupDTO.Assembly != null && groupDTO.Assembly.Length > 0 &&
           groupDTO.Class != null && groupDTO.Class.Length > 0 )
      {
        // we are loading a Group implemented as *.dll with List of Tests
        try
        {
          setupGroup = MonitorTestFactory.GetTestGroup( groupDTO );
        }
        catch( Exception e )
        {
          throw new Exception( "Exception getting group.  Assembly=|" + groupDTO.Assembly + "|", e );
        }
      }
      else
      {
        // we are loading standard MonitorTestGroup from the config file
        MonitorTestGroup group = new MonitorTestGroup( groupDTO );

        // setup tests
        if ( groupDTO.MonitorTests != null && groupDTO.MonitorTests.Length != 0 )
        {
          try
          {
            foreach( MonitorTestDTO testDTO in groupDTO.MonitorTests )
            {
              // One failing test ends the whole group; the wrapped exception names the group and
              // carries the original as its inner exception.
              IMonitorTest test = MonitorTestFactory.GetTest( testDTO );
              test.Group = group.Name;
              group.Add( test );
            }
          }
          catch( Exception e )
          {
            throw new Exception( "Exception getting group.  Name=|" + groupDTO.Name + "|", e );
          }
        }

        // setup subgroups
        if ( groupDTO.MonitorTestGroups != null && groupDTO.MonitorTestGroups.Length != 0 )
        {
          for( int i = 0; i < groupDTO.MonitorTestGroups.Length; i++ )
          {
            MonitorTestGroupDTO childGroupDTO = groupDTO.MonitorTestGroups[ i ];
            // Recursion builds the whole subtree before it is added, so nested groups are complete
            // when the parent returns.
            IMonitorTestGroup childGroup = SetupGroupFromDTO( collection, childGroupDTO, group );
            group.Add( childGroup );
          }
        }
        return group;
      }
      return setupGroup;
    }
    //-------------------------------------------------------------------------
    //--Helpers ---------------------------------------------------------------
    //-------------------------------------------------------------------------
    private static void AddGroup( MonitorTestGroupCollection collection, IMonitorTestGroup group )
    {
      collection.Add( group );
    }

    /// <summary>
    /// Cascade group properties down to all embedded groups and tests
    /// </summary>
    private static void CascadeGroupProperties( IMonitorTestGroup group )
    {
      // Walks the direct members and picks the overload by whether each member is a group; the
      // group overload calls back here, so the whole tree is covered.
      if ( group != null )
      {
        foreach( IMonitorTest test in group )
        {
          if ( test is IMonitorTestGroup )
            CascadeGroupProperties( group, test as IMonitorTestGroup );
          else
            CascadeGroupProperties( group, test );
        }
      }
    }

    /// <summary>
    /// Cascade/inherit groups from parent to child ( ensure any child config overrides win)
    /// </summary>
    private static void CascadeGroupProperties( IMonitorTestGroup parentGroup, IMonitorTestGroup childGroup )
    {
      if ( childGroup != null )
      {
        if ( parentGroup != null )
        {
          // Child Group becomes the parent's full name; String.Format writes a null FullName as an
          // empty string.
          childGroup.Group = String.Format( "{0}", parentGroup.FullName );
          // Notify lists are merged: child "a" under parent "b" becomes "a,b". If either side is
          // "none" in any case, the child keeps its own value. An empty child takes the parent's
          // value as is.
          if ( parentGroup.Notify != null && parentGroup.Notify.Length > 0 )
          {
            if ( childGroup.Notify != null && childGroup.Notify.Length > 0 )
            {
              if ( !parentGroup.Notify.ToLower().Equals( "none" ) && !childGroup.Notify.ToLower().Equals( "none" ) )
                childGroup.Notify = childGroup.Notify + "," + parentGroup.Notify;
            }
            else
              childGroup.Notify = parentGroup.Notify;
          }
          // ResultProfile and Owner are inherited only when the child has none, so a value set on
          // the child always wins.
          if ( childGroup.ResultProfile == null || childGroup.ResultProfile.Length == 0 )
          {
            if ( parentGroup.ResultProfile != null && parentGroup.ResultProfile.Length > 0 )
              childGroup.ResultProfile = parentGroup.ResultProfile;
          }
          if ( childGroup.Owner == null || childGroup.Owner.Length == 0 )
          {
            if ( parentGroup.Owner != null && parentGroup.Owner.Length > 0 )
              childGroup.Owner = parentGroup.Owner;
          }
        }
        // cascade this child group
        CascadeGroupProperties( childGroup );
      }
    }

    /// <summary>
    /// Cascade/inherit parent group properties to test ( ensure test config wins)
    /// </summary>
    private static void CascadeGroupProperties( IMonitorTestGroup parentGroup, IMonitorTest childTest )
    {
      // Same rules as the group overload, but tests have no children, so there is no recursion.
      if ( childTest != null && parentGroup != null )
      {
        childTest.Group = String.Format( "{0}", parentGroup.FullName );
        if ( parentGroup.Notify != null && parentGroup.Notify.Length > 0 )
        {
          if ( childTest.Notify != null && childTest.Notify.Length > 0 )
          {
            if ( !parentGroup.Notify.ToLower().Equals( "none" ) && !childTest.Notify.ToLower().Equals( "none" ) )
              childTest.Notify = childTest.Notify + "," + parentGroup.Notify;
          }
          else
            childTest.Notify = parentGroup.Notify;
        }
        if ( childTest.ResultProfile == null || childTest.ResultProfile.Length == 0 )
        {
          if ( parentGroup.ResultProfile != null && parentGroup.ResultProfile.Length > 0 )
            childTest.ResultProfile = parentGroup.ResultProfile;
        }
        if ( childTest.Owner == null || childTest.Owner.Length == 0 )
        {
          if ( parentGroup.Owner != null && parentGroup.Owner.Length > 0 )
            childTest.Owner = parentGroup.Owner;
        }
      }
    }

    /// <summary>
    /// Sends the message to Logging.LogInfo at info level.
    /// </summary>
    private static void Debug( string className, string methodName, string msg )
    {
      Logging.LogInfo( className, methodName, msg );
    }
    #endregion Helpers

	}//end: MonitoringSettings

  // class: MonitorTestGroup --------------------------------
  [Serializable]
  public class MonitorTestGroup : MonitorTestGroupBase
  {
    #region Constructors
    public MonitorTestGroup()
    {
    }
    public MonitorTestGroup( string name )
    {
      Name = name;
    }
    /// <summary>
    /// Notify and ResultProfile are copied only when non-empty, so the base values stay otherwise;
    /// Owner is copied even when null or empty.
    /// </summary>
    public MonitorTestGroup( MonitorTestGroupDTO groupDTO )
    {
      Name = groupDTO.Name;
      if ( groupDTO.Notify != null && groupDTO.Notify.Length > 0 )
        Notify = groupDTO.Notify;
      if ( groupDTO.ResultProfile != null && groupDTO.ResultProfile.Length > 0 )
        ResultProfile = groupDTO.ResultProfile;
      Owner = groupDTO.Owner;
      if ( groupDTO.Params != null )
      {
        for( int i = 0; i < groupDTO.Params.Length; i++ )
        {
          ParamDTO paramDTO = groupDTO.Params[ i ];
          // Parameters are added in configuration order under their declared names.
          Params.Add( paramDTO.Name, paramDTO.Value );
        }
      }
    }
    #endregion Constructors
  }

  // class: MonitorTestGroupCollection ----------------------
  public class MonitorTestGroupCollection : IList
  {
    #region Members
    private string _name;
    /// <summary>
    /// Backing store for every list operation; each member below forwards to it.
    /// </summary>
    private ArrayList _monitorTestGroups = new ArrayList();
    #endregion Members
    //----------------------------------------------------------------------
		//--Constructors ------------------------------------------------------
		//----------------------------------------------------------------------
    public MonitorTestGroupCollection()
    {
    }

    #region Properties
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return this._monitorTestGroups.IsReadOnly;
      }
    }
    object IList.this[ int index ]
    {
      get
      {
        return this[ index ];
      }
      set
      {
        // The untyped IList members check the type through ArgumentValidation.CheckExpectedType
        // before forwarding to the typed members.
        ArgumentValidation.CheckExpectedType( value, typeof( IMonitorTestGroup ), "value" );
        this[ index ] = value as IMonitorTestGroup;
      }
    }

    public IMonitorTestGroup this[ int index ]
    {
      get
      {
        // Items are stored only through typed members, so this cast never turns a real item into
        // null; a null stored by a caller comes back as null.
        return this._monitorTestGroups[ index ] as IMonitorTestGroup;
      }
      set
      {
        this._monitorTestGroups[ index ] = value;
      }
    }

    #endregion Properties
    #region Methods
    public void RemoveAt( int index )
    {
      this._monitorTestGroups.RemoveAt( index );
    }
    void IList.Insert( int index, object value )
    {
      ArgumentValidation.CheckExpectedType( value, typeof( IMonitorTestGroup ), "value" );
      this.Insert( index, value as IMonitorTestGroup );
    }
    public void Insert( int index, IMonitorTestGroup value )
    {
      this._monitorTestGroups.Insert( index, value );
    }
    void IList.Remove( object value )
    {
      ArgumentValidation.CheckExpectedType( value, typeof( IMonitorTestGroup ), "value" );
      this.Remove( value as IMonitorTestGroup );
    }

    public void Remove( IMonitorTestGroup value )
    {
      this._monitorTestGroups.Remove( value );
    }

    bool IList.Contains( object value )
    {
      ArgumentValidation.CheckExpectedType( value, typeof( IMonitorTestGroup ), "value" );
      return this.Contains( value as IMonitorTestGroup );
    }

    public bool Contains( IMonitorTestGroup value )
    {
      return this._monitorTestGroups.Contains( value );
    }

    public void Clear()
    {
      this._monitorTestGroups.Clear();
    }

    int IList.IndexOf( object value )
    {
      ArgumentValidation.CheckExpectedType( value, typeof( IMonitorTestGroup ), "value" );
      return this.IndexOf( value as IMonitorTestGroup );
    }

    public int IndexOf( IMonitorTestGroup value )
    {
      return this._monitorTestGroups.IndexOf( value );
    }

    int IList.Add( object value )
    {
      ArgumentValidation.CheckExpectedType( value, typeof( IMonitorTestGroup ), "value" );
      return this.Add( value as IMonitorTestGroup );
    }

    public int Add( IMonitorTestGroup value )
    {
      return this._monitorTestGroups.Add( value );
    }

    public bool IsFixedSize
    {
      get
      {
        // A new ArrayList is neither fixed-size nor read-only nor synchronized, and these
        // properties report the same.
        return this._monitorTestGroups.IsFixedSize;
      }
    }

    #endregion Methods
    #region ICollection Members

    public bool IsSynchronized
    {
      get
      {
        return this._monitorTestGroups.IsSynchronized;
      }
    }

    public int Count
    {
      get
      {
        return this._monitorTestGroups.Count;
      }
    }

    public void CopyTo( Array array, int index )
    {
      this._monitorTestGroups.CopyTo( array, index );
    }

    public object SyncRoot
    {
      get
      {
        return this._monitorTestGroups.SyncRoot;
      }
    }

    #endregion

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      // The ArrayList enumerator throws InvalidOperationException if the list changes during
      // enumeration.
      return this._monitorTestGroups.GetEnumerator();
    }
    #endregion
  }

}
