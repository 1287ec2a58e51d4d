/*
 * Shows the identity data of the gateway held in a document and hosts the settings editor that
 * matches its gateway type, plus factory reset and reboot commands. Setting Document subscribes to
 * the gateway's DataRefreshed event and calls ApplyGatewayType, which hands the document to either
 * the MS/TP editor or the IP editor and places that editor in EditorContainer. Refresh events are
 * moved to the UI thread. A config change picks the editor again, and both config and volatile
 * changes raise PropertyChanged for the five read-only properties bound through DataContext. The
 * command handlers run gateway calls on a worker task and report failures in message boxes.
 */
namespace EnOceanBacNetTool.Views
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;

  using Nortaza.Documents;
  using Nortaza.Wpf;
  using System.Threading;
  using Nortaza.Gateway;
  using Nortaza.Gateway.EnOcean.BacNet;
  using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;

  /// <summary>
  /// GatewaySettingsView.xaml の相互作用ロジック
  /// </summary>
  public partial class GatewaySettingsView : UserControl, INotifyPropertyChanged
  {
    private IDocument<IEnOceanBacNetGateway> _document;                     //!< 編集や表示を行う文書, document that is edited or displayed  
    private IEnOceanBacNetGateway _gateway;                                 //!< ゲートウェイの参照, reference of gateway 
    private GatewayInfo data;                         //!< 機器情報の参照, reference of the gateway information data  

    private UserControl settingsEditor;  //!< スマート有線用の設定エディタを表示する, display a setting editor for eo-bac

    public IDocument<IEnOceanBacNetGateway> Document
    {
      get { return _document; }
      set
      {
        // The old gateway is unsubscribed before the swap, so refreshes of a previously shown
        // gateway no longer reach this view.
        if (_document != null)
          _document.Content.DataRefreshed -= GatewayDataRefreshed;

        _document = value;
        // The new value must not be null, because its Content is read right away.
        _gateway = _document.Content;            // 機器情報を抽出 ; retrieve the device information
        _document.Content.DataRefreshed += GatewayDataRefreshed;
        // The GatewayID object read here is what every display property and RefreshConfig read
        // from afterwards.
        data = _document.Content.Data.GatewayID;

        ApplyGatewayType(data.GatewayType);
      }
    }

    public string ProductName
    {
      // A GatewayType missing from productNames makes this getter throw KeyNotFoundException.
      get { return productNames[data.GatewayType]; }
    }


    private readonly Dictionary<GatewayType, string> productNames = new Dictionary<GatewayType, string>()
    {
      { GatewayType.Undefined, "Undefined" },
      { GatewayType.EO_BAC, "EO-BAC" },
      { GatewayType.EO_BAC_IP, "EO-BAC-IP" },
      { GatewayType.EO_MOD_IP, "EO-MOD-IP" }
    };

    /// <summary>
    /// ProductID is the major part of the hardware version; for example, HWVersion 3.1.0 gives 3.
    /// </summary>
    public int ProductID
    {
      get
      {
        // Hack: HWVersion used for ProductID
        return data.HWVersion.Major;
      }
    }

    public string SWVersion
    {
      get
      {
        return ConvUtils.VersionToStr(data.SWVersion, 3);
      }
    }

    public string HWVersion
    {
      get
      {
        return ConvUtils.VersionToStr(data.HWVersion, 3);
      }
    }

    public string GatewayID
    {
      get { return data.DeviceID; }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Both editors are created once and reused; ApplyGatewayType only changes which one gets the
    /// document and is shown.
    /// </summary>
    private readonly GatewaySettingsEditorBacMstp editorBacMstp = new GatewaySettingsEditorBacMstp();
    private readonly GatewaySettingsEditorBacIP editorBacIp = new GatewaySettingsEditorBacIP();

    /// <summary>
    /// 初期化 ; initialize 
    /// </summary>
    public GatewaySettingsView()
    {
      InitializeComponent();

      // The XAML binds to this control's own properties, and the GenerateEvent calls are what
      // refresh those bindings.
      DataContext = this;
    }

    /// <summary>
    /// XMLを更新して通知する
    /// Update the XML and notify
    /// </summary>
    /// <param name="property"></param>
    protected void GenerateEvent(string property)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    private void GatewayDataRefreshed(object sender, DataRefreshedEventArgs e)
    {
      // The body is passed to the UI thread through this control's Dispatcher because it swaps
      // editors and raises binding notifications.
      Utility.PassToUIThread(this.Dispatcher, () =>
      {
        switch (e.EventType)
        {
          case DataRefreshedType.ConfigChanged:
            RefreshConfig(sender, e);
            break;
          case DataRefreshedType.VolatileChanged:
            RefreshVolatile(sender, e);
            break;
          // Refresh types other than config and volatile changes are ignored here.
          default:
            break;
        }
      });
    }

    private void RefreshConfig(object sender, DataRefreshedEventArgs e)
    {
      // hack
      ApplyGatewayType(data.GatewayType);
      // A config change also re-raises the volatile notifications, so names and versions are
      // refreshed along with the editor.
      RefreshVolatile(sender, e);
    }

    private void RefreshVolatile(object sender, DataRefreshedEventArgs e)
    {
      GenerateEvent("ProductName");
      GenerateEvent("ProductID");
      GenerateEvent("SWVersion");
      GenerateEvent("HWVersion");
      GenerateEvent("GatewayID");
    }

    /// <summary>
    /// ゲートウェイタイプに合わせ、設定エディタを更新する
    /// Update according to the gateway type setting editor
    /// </summary>
    private void ApplyGatewayType(GatewayType gatewayType)
    {
      // Both editors are handed null first, so only the editor for the current type keeps the
      // document. For Undefined or any other type, neither editor gets it and EditorContainer
      // keeps its previous content.
      editorBacMstp.Document = null;
      editorBacIp.Document = null;

      switch (gatewayType)
      {
        case GatewayType.EO_BAC:
          editorBacMstp.Document = _document;
          EditorContainer.Content = editorBacMstp;
          break;
        case GatewayType.EO_BAC_IP:
          editorBacIp.Document = _document;
          EditorContainer.Content = editorBacIp;
          editorBacIp.grp_bacnet.Visibility = Visibility.Visible;
          break;
        // Modbus IP gateways reuse the IP editor with its BACnet group collapsed, while EO_BAC_IP
        // shows that group.
        case GatewayType.EO_MOD_IP:
          editorBacIp.Document = _document;
          EditorContainer.Content = editorBacIp;
          editorBacIp.grp_bacnet.Visibility = Visibility.Collapsed;
          break;
        default:
          break;
      }
    }


    private async void Button_Factory_Click(object sender, RoutedEventArgs e)
    {
      const string warn_str = "This will delete all configuration including network settings and passwords.\nDo you wish to continue?";
      var result = MessageBox.Show(Application.Current.MainWindow, warn_str, "Factory reset", MessageBoxButton.YesNo, MessageBoxImage.Warning);
      if (result == MessageBoxResult.No)
        return;

      // Only failures within 3 s of this moment get an error message. The worker sleeps 5 s before
      // its first gateway call, so an exception from the reset command or the reload just closes
      // the progress dialog silently.
      var timeStart = DateTime.Now;
      var dlg = new ProgressInfoView { Owner = Application.Current.MainWindow, CancellationTokenSource = null };
      dlg.Show();
      try
      {
        dlg.OperationText = "Overwriting gateway configuration by factory settings...";
        // Polling stays stopped while the reset command is sent and the configuration is reloaded,
        // and the worker restarts it at the end, also when the command or the reload fails.
        _gateway.GetPoller().StopPolling();
        await System.Threading.Tasks.Task.Run(() =>
        {
          try
          {
            // The sequence is a 5 s wait, the Default command, a 30 s wait, then a configuration
            // reload, so a reset takes at least 35 s.
            Thread.Sleep(TimeSpan.FromSeconds(5));
            _gateway.SimpleCommand((byte)CmdNO.Default, null);
            Thread.Sleep(TimeSpan.FromSeconds(30));
            // The dialog is a UI object, so its text is changed through the Dispatcher rather than
            // from the worker thread.
            Utility.PassToUIThread(this.Dispatcher,
              () => dlg.OperationText = "Reloading gateway configuration...");
            _gateway.LoadConfig(CancellationToken.None);
          }
          finally
          {
            _gateway.GetPoller().StartPolling();
          }
        });
        dlg.Close();
        MessageBox.Show(dlg, "Factory reset done.", "Factory reset", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
      catch (Exception ex)
      {
        dlg.Close();
        if (DateTime.Now - timeStart > TimeSpan.FromSeconds(3))
          return;

        var errMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
        string errorText = "There is a problem, please try again. \n\n" + ex.Message + errMsg;
        MessageBox.Show(Application.Current.MainWindow, errorText, "Factory reset", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    private async void Button_Reboot_Click(object sender, RoutedEventArgs e)
    {
      const string warn_str = "The system will restart.\nDo you wish to continue?";
      var result = MessageBox.Show(Application.Current.MainWindow, warn_str, "Reboot", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
      if (result == MessageBoxResult.No)
        return;

      try
      {
        // Disconnect runs only after the reboot command returns without an exception; on failure
        // the connection is kept and the error is shown.
        await System.Threading.Tasks.Task.Run(() => _gateway.SimpleCommand((byte)CmdNO.Reboot, null));
        CustomCommands.Disconnect.Execute(null, this);
      }
      catch (Exception ex)
      {
        var errMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
        string errorText = "There is a problem, please try again. \n\n" + ex.Message + errMsg;
        MessageBox.Show(Application.Current.MainWindow, errorText, "Reboot", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

  }
}
