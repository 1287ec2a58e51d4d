namespace EnOceanBacNetTool.Views
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using System.Threading;
  using Nortaza.Gateway;
  using Nortaza.Gateway.EnOcean.BacNet;
  using Nortaza.Wpf;
  using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
  using NumericUpDown = System.Windows.Forms.NumericUpDown;

  /// <summary>
  /// MS/TPゲートウェイの設定用UserControl
  /// UserControl for editing the settings of an MS/TP gateway
  /// </summary>
  public partial class GatewaySettingsEditorBacMstp : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// This is null until Document is set, and the Document setter reads it to find the previous
    /// gateway.
    /// </summary>
    private Nortaza.Documents.IDocument<IEnOceanBacNetGateway> _document;   //!< 設定エディタが開いているドキュメント, editing document 
    private IEnOceanBacNetGateway _gateway;             //!< エディタが開くゲートウェイの情報, data of editing gateway 
    private bool _changed;                              //!< データが変更されたか否か true if data was changed

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// IDocumentに対し内容操作を行うためのやりとり用
    /// this field is used to provide the interface to operate the content of IDocument
    /// </summary>
    public Nortaza.Documents.IDocument<IEnOceanBacNetGateway> Document
    {
      get { return _document;  }
      set
      {
        // _gateway still refers to the previous document's content here, so the handler must be
        // removed before _gateway is cleared.
        if (_document != null)
          _gateway.DataRefreshed -= ValuesRefreshed;

        _document = value;
        _gateway = null;

        if (_document != null)
        {
          _gateway = value.Content;
          _gateway.DataRefreshed += ValuesRefreshed;
          // LoadSettings also clears the changed flag, so switching documents discards unsaved
          // edits in the form.
          LoadSettings();
        }
      }
    }

    /// <summary>
    /// 初期化, initialized
    /// </summary>
    public GatewaySettingsEditorBacMstp()
    {
      this.InitializeComponent();
      
      // comboboxのデータソースを設定する, set the data source for comboboxs
      cb_Baudrate.ItemsSource = ConvUtils.GetEnumElementsFromZeroUp<BaudRate>();

      // Each numeric box gets both a focus hook and a mouse-down hook so that clicking into it
      // selects its whole text (see quickBoxs_Enter).
      nbox_MstpAddr.GotFocus += quickBoxs_Enter;
      nbox_MstpAddr.MouseDown += quickBoxs_MouseDown;
      nbox_OffsetId.GotFocus += quickBoxs_Enter;
      nbox_OffsetId.MouseDown += quickBoxs_MouseDown;
      cb_CovMode.ItemsSource = ConvUtils.GetEnumElementsFromZeroUp<COV>();
      nbox_Timeout.GotFocus += quickBoxs_Enter;
      nbox_Timeout.MouseDown += quickBoxs_MouseDown;
      nbox_NumOfRetries.GotFocus += quickBoxs_Enter;
      nbox_NumOfRetries.MouseDown += quickBoxs_MouseDown;
      nbox_MaxMaster.GotFocus += quickBoxs_Enter;
      nbox_MaxMaster.MouseDown += quickBoxs_MouseDown;
      nbox_MaxInfoFrames.GotFocus += quickBoxs_Enter;
      nbox_MaxInfoFrames.MouseDown += quickBoxs_MouseDown;
      cb_Repeater.ItemsSource = ConvUtils.GetEnumElementsFromZeroUp<Repeater>();
      cb_LedIndication.ItemsSource = ConvUtils.GetEnumElementsFromZeroUp<LEDIndication>();

      DataContext = this;
    }

    # region value changed, データ変更
    /// <summary>
    /// インタフェースからの更新要求; 既に変更がある場合は変更が失なわれないよう更新しない。 
    /// Update request form dataset; If it was changed, do not update.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ValuesRefreshed(object sender, DataRefreshedEventArgs e)
    {
      // Controls and _changed are only touched on the dispatcher thread, whichever thread raised
      // DataRefreshed.
      Utility.PassToUIThread(this.Dispatcher, () =>
      {
        // Only configuration changes reload the form, and only while the user has no unsaved
        // edits.
        if ((e.EventType == DataRefreshedType.ConfigChanged) && !_changed)
          LoadSettings();
      });
    }
    #endregion

    # region load setting, 設定値の表示
    /// <summary>
    /// ゲートウェイの設定情報を表示する表示する, Display the gateway setting
    /// </summary>
    private void LoadSettings()
    {
      // Every control is reset first, so no field keeps a value from earlier data.
      InitDisplay();    // モデルにロードさせる, load on Model
      DisplayData(_gateway.Data.GatewaySettings);
      // Filling the controls raises their change events, so the flag is cleared afterwards to make
      // a fresh load count as unchanged.
      SetChanged(false);
    }

    /// <summary>
    /// UIControlに設定を表示する, データを実装ファイルから表示する場合に無変更について設定し直す効果を得られる 
    /// display the data on the UIControls, When you display the data from the csf file, 
    /// you will get the effect of re-setting unchanged
    /// </summary>
    /// <param name="data">表示するデータの参照、setteingValueの参照を渡す, pass the reference of the device data to display</param>
    private void DisplayData(GatewaySettings data)
    {
      // NumericUpDown.Value throws outside Minimum..Maximum, so such a value is clamped instead.
      // For example, MstpAddress 200 with Maximum 127 shows 127.
      Action<NumericUpDown, int> nbox_setValue = (nbox, value) =>
      {
        try
        {
          nbox.Value = value;
        }
        catch (Exception)
        {

          nbox.Value = value > nbox.Value ? nbox.Maximum : nbox.Minimum;
        }
      };
      cb_Baudrate.SelectedItem = data.BaudRate;
      nbox_setValue(nbox_MstpAddr, data.MstpAddress);
      nbox_setValue(nbox_OffsetId, data.OffsetId);
      cb_CovMode.SelectedItem = data.COVMode;
      // This is computed from the stored settings, not from the boxes, so it does not follow
      // unsaved edits or restored defaults.
      tbox_DeviceObjID.Text = $"({GetDeviceInstID()})";
      nbox_setValue(nbox_Timeout, data.Timeout);
      nbox_setValue(nbox_NumOfRetries, data.NumOfRetries);
      nbox_setValue(nbox_MaxMaster, data.MaxMaster);
      nbox_setValue(nbox_MaxInfoFrames, data.MaxInfoFrames);
      tbox_Name.Text = data.Name;
      tbox_Location.Text = data.Location;
      tbox_Description.Text = data.Description;
      cb_Repeater.SelectedItem = data.Repeater;
      // EURID and BaseID are read-only here, and SaveSettings never copies them into the saved
      // data.
      tbox_EURID.Text = data.EURID.ToString();
      tbox_BaseID.Text = data.BaseID.ToString();
      cb_LedIndication.SelectedItem = data.LEDIndication;
    }
    #endregion

    /// <summary>
    /// XMLを更新して通知する
    /// Update the XML and notify
    /// </summary>
    /// <param name="property"></param>
    private void GenerateEvent(string property)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    #region save settings, 設定の保存

    /// <summary>
    /// 値を保存する, バイナリデータは変更なし 
    /// Save the settings, binary data unchanged
    /// </summary>
    private void SaveSettings()
    {
      // Only the editable fields are filled in below.
      GatewaySettings newData = new GatewaySettings();

      // SaveSettings runs via Task.Run, so the controls are read through the dispatcher while
      // SaveGatewaySettings stays off the UI thread.
      Utility.PassToUIThread(this.Dispatcher, () =>
      {
        // Each combo box needs a selection here, because unboxing a null SelectedItem to an enum
        // throws. Button_Save_Click reports that exception.
        newData.BaudRate = (BaudRate)cb_Baudrate.SelectedItem;
        newData.OffsetId = (int)nbox_OffsetId.Value;
        newData.MstpAddress = (int)nbox_MstpAddr.Value;
        newData.COVMode = (COV)cb_CovMode.SelectedItem;
        newData.Timeout = (int)nbox_Timeout.Value;
        newData.NumOfRetries = (int)nbox_NumOfRetries.Value;
        newData.MaxMaster = (int)nbox_MaxMaster.Value;
        newData.MaxInfoFrames = (int)nbox_MaxInfoFrames.Value;
        newData.Name = tbox_Name.Text;
        newData.Location = tbox_Location.Text;
        newData.Description = tbox_Description.Text;

        newData.Repeater = (Repeater)cb_Repeater.SelectedItem;
        newData.LEDIndication = (LEDIndication)cb_LedIndication.SelectedItem;
      });
      _gateway.SaveGatewaySettings(newData);
    }

    /// <summary>
    /// 変更の有無を登録, 有なら破棄可能, 無なら他のデータを選んでコントロール
    /// Register whether there is a change, discardable, control by selecting other data
    /// </summary>
    /// <param name="changed"></param>
    private void SetChanged(bool changed)
    {
      // Change events raised before the control is loaded do not enable Save and Cancel. Clearing
      // the flag is always applied.
      if (changed && (!IsLoaded))
        return;

      _changed = changed;
      // Save and Cancel are enabled exactly while there are unsaved edits.
      Button_Save.IsEnabled = changed;
      Button_Cancel.IsEnabled = changed;
    }
    #endregion

    /// <summary>
    /// デフォルトの値を設定する
    /// set the default setting 
    /// </summary>
    private void RestoreDefaultSettings()
    {
      // The defaults are only shown in the form; nothing reaches the gateway until Save is
      // pressed.
      DisplayData(_gateway.Data.GatewaySettings.GetDefaults());
    }

    /// <summary>
    /// UIの表示を初期化する, 表示が上書きできないデータを表示前に初期化する
    /// init the UI display, initialize data that the display can not overwritten
    /// </summary>
    private void InitDisplay()
    {
      tbox_DeviceObjID.Text = "";
      cb_Baudrate.SelectedItem = null;
      nbox_OffsetId.Value = nbox_OffsetId.Minimum;
      nbox_MstpAddr.Value = nbox_MstpAddr.Minimum;
      cb_CovMode.SelectedItem = null;
      nbox_Timeout.Value = nbox_Timeout.Minimum;
      nbox_NumOfRetries.Value = nbox_NumOfRetries.Minimum;
      nbox_MaxMaster.Value = nbox_MaxMaster.Minimum;
      nbox_MaxInfoFrames.Value = nbox_MaxInfoFrames.Minimum;
      tbox_Name.Text = "";
      tbox_Location.Text = "";
      tbox_Description.Text = "";
      cb_Repeater.SelectedItem = null;
      tbox_EURID.Text = "";
      tbox_BaseID.Text = "";
      cb_LedIndication.SelectedItem = null;
    }

    # region event handler, イベントハンドラ

    /// <summary>
    /// 変更内容のコントローラがONできるようにする
    /// make the controller for the changes can be turned on
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      SetChanged(true);
    }

    /// <summary>
    /// 変更内容のコントローラがONできるようにする
    /// make the controller for the changes can be turned on
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbox_TextChanged(object sender, TextChangedEventArgs e)
    {
      SetChanged(true);
    }

    /// <summary>
    /// 変更内容のコントローラがONできるようにする
    /// make the controller for the changes can be turned on
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ChangedEvent(object sender, EventArgs e)
    {
      SetChanged(true);
    }

    /// <summary>
    /// DefaultSettingボタンのイベントハンドラ
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_RestoreDefaults_Click(object sender, RoutedEventArgs e)
    {
      RestoreDefaultSettings();
      // The flag is set explicitly because restored values that equal the current ones raise no
      // change events.
      SetChanged(true);
    }

    /// <summary>
    /// Saveボタンのイベントハンドラ 
    /// event handler for the Save button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void Button_Save_Click(object sender, RoutedEventArgs e)
    {

      try
      {
        string errMsg;
        if (CheckComplete(out errMsg))
        {
          try
          {
            // The gateway is written off the UI thread so the window stays responsive.
            await System.Threading.Tasks.Task.Run(() => SaveSettings() );
          }
          finally
          {
            // The form is redisplayed from the model even when saving throws. On failure
            // SetChanged(false) is skipped and the exception reaches the outer catch.
            DisplayData(_gateway.Data.GatewaySettings);
          }
          SetChanged(false);
        }
        else
        {
          MessageBox.Show(errMsg, "Save", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }
      catch (Exception ex)
      {
        // Only one level of InnerException is appended, on its own line.
        var errMsg2 = (ex.InnerException == null ? "" : "\n" + ex.InnerException.Message);
        MessageBox.Show(Application.Current.MainWindow, ex.Message + errMsg2, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// データ入力が完了したか確認する 
    /// check whether data entry has been completed
    /// </summary>
    /// <param name="msg"></param>
    /// <returns>データが完了しているならtrue, do not have correct values ? false : true</returns>
    private bool CheckComplete(out string msg)
    {
      msg = null;

      return true;
    }

    /// <summary>
    /// キャンセルボタンのイベントハンドラ
    /// event handler for the cancel button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Cancel_Click(object sender, RoutedEventArgs e)
    {
      // Reloading from the model discards the edits and disables Save and Cancel.
      LoadSettings();
    }

    /// <summary>
    /// ロードイベントのイベントハンドラ
    /// event handler for the loading event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
    #endregion


    /// <summary>
    /// 他の入力によりフォーカス前にマウスを用いて選ぶ用
    /// for the use you can select with the mouse before the focus by other inputs 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    bool selectByMouse;
    /// <summary>
    /// Focusing selects all text and arms a one-shot flag, because the mouse-down of a click-focus
    /// would otherwise replace the selection with a caret.
    /// </summary>
    private void quickBoxs_Enter(object sender, EventArgs e)
    {
      NumericUpDown nbox = sender as NumericUpDown;
      nbox.Select();
      nbox.Select(0, nbox.Text.Length);
      selectByMouse = true;
    }

    /// <summary>
    /// Only the first mouse-down after focusing re-selects everything; later clicks place the caret
    /// normally.
    /// </summary>
    private void quickBoxs_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      NumericUpDown nbox = sender as NumericUpDown;
      if(selectByMouse)
      {
        nbox.Select(0, nbox.Text.Length);
        selectByMouse = false;
      }
    }

    private int GetDeviceInstID()
    {
      // For example, offset 1000 and MS/TP address 5 give 1005. The values come from the saved
      // settings.
      return _gateway.Data.GatewaySettings.OffsetId + _gateway.Data.GatewaySettings.MstpAddress;
    }
  }
}
