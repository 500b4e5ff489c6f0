using System.Diagnostics.CodeAnalysis;

namespace NanoDropOne.Common.Constants
{
  /// <summary>
  /// Provides commonly-used configuration constants.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public static class ConfigConstants
  {
    /// <summary>
    /// The full name of the RabbitMQ service.
    /// </summary>
    public const string RabbitMQServiceName = "RabbitMQ NanoDrop One";

    /// <summary>
    /// The full name of the Analysis Server.
    /// </summary>
    public const string AnalysisServer = "BrimerelScientificNanodropOneAnalysisServer";

    /// <summary>
    /// The full name of the Daemon Service.
    /// </summary>
    public const string DaemonService = "BrimerelScientificNanodropOneDaemonService";
    
    /// <summary>
    /// The full name of the Data Server.
    /// </summary>
    public const string DataServer = "BrimerelScientificNanodropOneDataServer";

    /// <summary>
    /// The full name of the Instrument Server.
    /// </summary>
    public const string InstrumentServer = "BrimerelScientificNanodropOneInstrumentServer";

    /// <summary>
    /// The full name of the Measurement Server.
    /// </summary>
    public const string MeasureServer = "BrimerelScientificNanodropOneMeasureServer";

    /// <summary>
    /// The Analysis Server's process name.
    /// </summary>
    public const string AnalysisServerProcess = "Pegasus.Backend.Services.AnalysisServer";

    /// <summary>
    /// The Daemon Service's process name.
    /// </summary>
    public const string DaemonServiceProcess = "Pegasus.Backend.Services.DaemonService";

    /// <summary>
    /// The Data Server's process name.
    /// </summary>
    public const string DataServerProcess = "Pegasus.Backend.Services.DataServer";

    /// <summary>
    /// The Instrument Server's process name.
    /// </summary>
    public const string InstrumentServerProcess = "Pegasus.Backend.Services.InstrumentServer";

    /// <summary>
    /// The Measurement Server's process name.
    /// </summary>
    public const string MeasureServerProcess = "Pegasus.Backend.Services.MeasureServer";

    /// <summary>
    /// The default database service name.
    /// </summary>
    public const string DefaultDatabaseServiceName = "MariaDB";

    /// <summary>
    /// The database root user name.
    /// </summary>
    public const string DatabaseRootUserName = "root";

    /// <summary>
    /// The local host name.
    /// </summary>
    public const string LocalServerAddress = "localhost";

    /// <summary>
    /// The user name for the RabbitMQ administrator.
    /// </summary>
    public const string RabbitMqAdminUserName = "dranono_admin_ndo";

    /// <summary>
    /// The full name of the NanoDrop One Data Viewer Services.
    /// </summary>
    public const string NanoDropOneDataViewerServices = "Brimerel.NanoDropOne.PCService";

    /// <summary>
    /// The host name in which the Password Management Server should be setup to.
    /// </summary>
    public const string PasswordManagementHostName = "localhost";

    // ND8 constants

    /// <summary>
    /// The full name of the ND8 Analysis service.
    /// </summary>
    public const string ND8AnalysisService = "BrimerelScientificNanoDropEightAnalysisService";

    /// <summary>
    /// The full name of the ND8 Data service.
    /// </summary>
    public const string ND8DataService = "BrimerelScientificNanoDropEightDataService";

    /// <summary>
    /// The full name of the ND8 Measure service.
    /// </summary>
    public const string ND8MeasureService = "BrimerelScientificNanoDropEightMeasureService";

    /// <summary>
    /// The full name of the ND8 Instrument service.
    /// </summary>
    public const string ND8InstrumentService = "BrimerelScientificNanoDropEightInstrumentService";

    /// <summary>
    /// The full name of the ND8 Message Hub service.
    /// </summary>
    public const string ND8MessageHubService = "BrimerelScientificNanoDropEightMessageHubService";

    /// <summary>
    /// The full name of the ND8 Api Gateway service.
    /// </summary>
    public const string ND8ApiGatewayService = "BrimerelScientificNanoDropEightApiGatewayService";

    /// <summary>
    /// The ND8 Analysis service process name.
    /// </summary>
    public const string ND8AnalysisServiceProcess = "NanoDropEight.Backend.Services.AnalysisService";
    
    /// <summary>
    /// The ND8 Data service process name.
    /// </summary>
    public const string ND8DataServiceProcess = "NanoDropEight.Backend.Services.DataService";
    
    /// <summary>
    /// The ND8 Measure service process name.
    /// </summary>
    public const string ND8MeasureServiceProcess = "NanoDropEight.Backend.Services.MeasureService";
    
    /// <summary>
    /// The ND8 Instrument service process name.
    /// </summary>
    public const string ND8InstrumentServiceProcess = "NanoDropEight.Backend.Services.InstrumentService";
    
    /// <summary>
    /// The ND8 Message Hub service process name.
    /// </summary>
    public const string ND8MessageHubServiceProcess = "NanoDropEight.Backend.Services.MessageHubService";
    
    /// <summary>
    /// The ND8 Api Gateway service process name.
    /// </summary>
    public const string ND8ApiGatewayServiceProcess = "NanoDropEight.Backend.Services.ApiGatewayService";
  }
}
