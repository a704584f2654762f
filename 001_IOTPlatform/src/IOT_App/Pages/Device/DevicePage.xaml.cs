/*
 * Shows the device list page: it keeps a "(connected / total)" count label up to date, fills a
 * ListView from either SubscriptionList.Instance or DeviceViewModel.Instance, and lets the user
 * switch connected devices on or off and rename them. The constructor hooks empty handlers to
 * NetMessaging events and binds the view to the shared subscription list. LoadData then awaits the
 * DevicelistManager fetches, passes the results to DeviceViewModel, rebinds the list and calls
 * InitMqtt. InitMqtt attaches the handlers that update the page, makes sure AWSMqtt has
 * certificate, key and CA paths (downloading the files through an IAWSS3 service when any is
 * null), and starts NetMessaging. The page field BooleanValue, set by OnSwitchToggled, is copied
 * into the header each time CreateHeader or AddSwitch rebuilds it.
 */
using GalaSoft.MvvmLight.Command;
using IOTPlatform.Helper;
using IOTPlatform.Services;
using IOTPlatform.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        /// <summary>
        /// Shared singleton list of device subscriptions; the constructor, SwitchControl, IndexOf,
        /// the segmented-control handler and Instance_DataReceived read it, and LoadData
        /// reinitializes it before filling the view model.
        /// </summary>
        public SubscriptionList List = SubscriptionList.Instance;

        /// <summary>
        /// Builds the XAML tree, subscribes to NetMessaging, sets the title and device count, then
        /// binds the page and the list to the shared subscription list.
        /// </summary>
        [Obsolete]
        public DevicePage()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception e)
            {
                // A XAML load error is only traced, and construction continues with the steps
                // below.
                Trace.WriteLine(e.Message);
            }

            // These handlers have empty bodies; the handlers that change the page are attached by
            // InitMqtt. Instance_ListViewReady and Instance_DataSent1 are attached again there, so
            // after InitMqtt each of them runs twice per event.
            NetMessaging.Instance.ListViewReady += Instance_ListViewReady;
            NetMessaging.Instance.DataReceived += Instance_DataReceived1; ;
            NetMessaging.Instance.DataSent += Instance_DataSent1; ;
            NetMessaging.Instance.Connected += Instance_Connected1; ;
            NetMessaging.Instance.Disconnected += Instance_Disconnected1; ;

            // Both branches compute the same count and differ only in the title, which is the last
            // used device name or an empty string.
            if (!string.IsNullOrEmpty(AppConstant.User.LastDevice))
            {
                lblTitle.Text = AppConstant.User.LastDevice;
                int tDeviceCount = List.Count;
                // Connected entries are grouped by TopicDevice and only the distinct keys are
                // counted, while the total counts every entry: for 5 entries of which 3 are
                // connected with TopicDevice values A, A and B, the label reads "(2 / 5)".
                var lookup = List.Where(a => a.IsConnected == true).ToLookup(a => a.TopicDevice);
                var connCount = lookup.Select(g => g.Key).ToList().Count;
                lblDeviceCount.Text = string.Format("({0} / {1})", connCount, tDeviceCount);
            }
            else
            {
                lblTitle.Text = "";
                int tDeviceCount = List.Count;
                var lookup = List.Where(a => a.IsConnected == true).ToLookup(a => a.TopicDevice);
                var connCount = lookup.Select(g => g.Key).ToList().Count;
                lblDeviceCount.Text = string.Format("({0} / {1})", connCount, tDeviceCount);
            }

            // The page starts bound to the subscription list; LoadData, Instance_Connected and
            // Instance_Disconnected later rebind the page and the list to
            // DeviceViewModel.Instance, so the source shown depends on which of them ran last.
            this.BindingContext = List;
            ListViewDevice.ItemsSource = List.DStatus;
        }

        /// <summary>
        /// Empty handler, attached both in the constructor and in InitMqtt; sent messages cause no
        /// page update.
        /// </summary>
        private void Instance_DataSent1(object sender, AWSMessageEventArgs e)
        {
        }

        private void Instance_DataReceived1(object sender, AWSMqttEventArgs e)
        {
        }

        private void Instance_Disconnected1(object sender, AWSMqttEventArgs e)
        {
        }

        private void Instance_Connected1(object sender, AWSMqttEventArgs e)
        {
        }

        private void Instance_ListViewReady(object sender, ListViewReadyEventArgs e)
        {
        }

        /// <summary>
        /// Runs for each DataReceived event once InitMqtt has attached it; the label and ListView
        /// are updated inside BeginInvokeOnMainThread because Xamarin.Forms controls must be
        /// changed on the main thread.
        /// </summary>
        private void Instance_DataReceived(object sender, AWSMqttEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Same count as in the constructor: distinct TopicDevice values among connected
                // entries over the total number of entries.
                int tDeviceCount = List.Count;
                var lookup = List.Where(a => a.IsConnected == true).ToLookup(a => a.TopicDevice);
                var connCount = lookup.Select(g => g.Key).ToList().Count;
                lblDeviceCount.Text = string.Format("({0} / {1})", connCount, tDeviceCount);
                Trace.WriteLine("DeviceCount = " + tDeviceCount + ", connCnt = " + connCount);

                // Assigning null first makes the ListView drop its current items and rebuild from
                // DStatus, even when DStatus is the same collection instance as before.
                ListViewDevice.ItemsSource = null;
                ListViewDevice.ItemsSource = List.DStatus;

                // With no header yet, CreateHeader builds one; afterwards AddSwitch runs. Both
                // assign a new ContentView, so the header is rebuilt on every message that arrives
                // while DStatus is set.
                if (List.DStatus != null)
                {
                    if (ListViewDevice.Header != null)
                    {
                        AddSwitch();
                    }
                    else
                    {
                        CreateHeader();
                    }
                }
            });
        }

        /// <summary>
        /// Precondition: sender must be a boxed int holding the connection index, and e must carry
        /// a Subscription in messanger and an AWSMqtt in Client; otherwise a cast throws. A null
        /// sender or null e skips all work.
        /// </summary>
        private void Instance_Disconnected(object sender, ConnectEventArgs e)
        {
            if (sender != null && e != null)
            {
                int count = (int)sender;
                Subscription tSub = (Subscription)e.messanger;
                AWSMqtt MQTTClient = (AWSMqtt)e.Client;
                Trace.WriteLine("DisConnected[" + count + "] Client Id : " + tSub.ClientId + ". topic : " + MQTTClient.Topic);
                // GetDeviceList runs on the raising thread before the UI update is queued, so the
                // counts read inside the lambda are taken after that refresh.
                DeviceViewModel.Instance.GetDeviceList();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Counts come from the view model here, Count filling the first slot and
                    // CountAll the second, not from the subscription list that the constructor
                    // uses.
                    int deviceCount = DeviceViewModel.Instance.CountAll;
                    int connCount = DeviceViewModel.Instance.Count;
                    lblDeviceCount.Text = string.Format("({0} / {1})", connCount, deviceCount);
                    Trace.WriteLine("DeviceCount = " + deviceCount + ", connCnt = " + connCount);

                    this.BindingContext = DeviceViewModel.Instance;
                    ListViewDevice.ItemsSource = DeviceViewModel.Instance;
                    ListViewDevice.Focus();

                    // Unlike Instance_DataReceived, this handler also requires the existing header
                    // to have content before it calls AddSwitch. The cast assumes any header is a
                    // ContentView, which both CreateHeader and AddSwitch produce.
                    if (ListViewDevice.Header != null && ((ContentView)ListViewDevice.Header).Content != null)
                    {
                        AddSwitch();
                    }
                    else
                    {
                        CreateHeader();
                    }
                });
            }
        }

        /// <summary>
        /// Same preconditions on sender and e as Instance_Disconnected, but the device list is not
        /// refreshed and the header is not rebuilt. The label and ListView are set without
        /// BeginInvokeOnMainThread, so the event must be raised on the UI thread.
        /// </summary>
        private void Instance_Connected(object sender, ConnectEventArgs e)
        {
            if (sender != null && e != null)
            {
                int count = (int)sender;
                Subscription tSub = (Subscription)e.messanger;
                AWSMqtt MQTTClient = (AWSMqtt)e.Client;
                Trace.WriteLine("Connected[" + count + "] Client Id : " + tSub.ClientId + ". topic : " + MQTTClient.Topic);

                int deviceCount = DeviceViewModel.Instance.CountAll;
                int connCount = DeviceViewModel.Instance.Count;
                lblDeviceCount.Text = string.Format("({0} / {1})", connCount, deviceCount);
                Trace.WriteLine("DeviceCount = " + deviceCount + ", connCnt = " + connCount);

                this.BindingContext = DeviceViewModel.Instance;
                ListViewDevice.ItemsSource = DeviceViewModel.Instance;
                ListViewDevice.Focus();
            }
        }

        /// <summary>
        /// Sets every connected entry of the shared list to the requested state, marks it as
        /// switching, and sends one ActivateDevice request per entry with the user's serial and
        /// that entry's TopicHost. The foreach casts every connected item to StatusList.
        /// </summary>
        public void SwitchControl(bool tSwitch)
        {
            foreach (StatusList tSub in List.Where(a => a.IsConnected == true))
            {
                tSub.BooleanValue = tSwitch;
                tSub.Switching1 = true;
                // Execute starts the async lambda and returns at its first await, so the loop
                // sends every request without waiting for replies, and errors from ActivateDevice
                // do not surface in this loop. Each iteration has its own tSub, so each request
                // uses its own entry's host.
                Command registerDeviceRequest = new Command(async () => {
                    await DevicelistManager.ActivateDevice(AppConstant.User.Serial, tSub.TopicHost, tSwitch);
                });
                registerDeviceRequest.Execute(null);
            }
        }

        /// <summary>
        /// Same as the overload above, but only for the given items. Each one is matched back to
        /// the shared list by Index through IndexOf, so the list's own entry is changed rather than
        /// the object passed in. If no entry has that Index, IndexOf returns null and the property
        /// set throws.
        /// </summary>
        public void SwitchControl(List<StatusList> tList, bool tSwitch)
        {
            foreach (var item in tList)
            {
                var tSub = IndexOf(item.Index);
                tSub.BooleanValue = tSwitch;
                tSub.Switching1 = true;
                Command registerDeviceRequest = new Command(async () => {
                    await DevicelistManager.ActivateDevice(AppConstant.User.Serial, tSub.TopicHost, tSwitch);
                });
                registerDeviceRequest.Execute(null);
            }
        }

        /// <summary>
        /// Linear search of the shared list that returns the first entry whose Index equals sid, or
        /// null when none matches; with duplicate indexes only the first entry is ever found.
        /// </summary>
        public MessageList IndexOf(int sid)
        {
            MessageList tSubs = null;

            foreach(StatusList tSub in List)
            {
                if (tSub.Index == sid)
                {
                    tSubs = tSub;
                    break;
                }
            }
            return tSubs;
        }


        /// <summary>
        /// Awaits six DevicelistManager fetches for the current user one after another,
        /// reinitializes the shared list, passes DevicelistManager's fields to the matching
        /// DeviceViewModel Init methods, and then refreshes the device list.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                await DevicelistManager.GetDevicelistbyName(AppConstant.User.UserId);
                await DevicelistManager.GetDevicelistbyModel(AppConstant.User.UserId);
                await DevicelistManager.GetPublishTopics(AppConstant.User.UserId);
                await DevicelistManager.GetSubscribedTopics(AppConstant.User.UserId);
                await DevicelistManager.GetTopicsPair(AppConstant.User.UserId);
                await DevicelistManager.GetDeviceTopicMaps(AppConstant.User.UserId);

                List.Initialize();

                // The Init calls read DevicelistManager fields, so they must stay after every
                // fetch above has completed.
                DeviceViewModel.Instance.InitWithDevicelist(DevicelistManager.l);
                DeviceViewModel.Instance.InitWithDeviceModel(DevicelistManager.d);
                DeviceViewModel.Instance.InitWithDevicePublishedTopicList(DevicelistManager.p);
                DeviceViewModel.Instance.InitWithDeviceSubscribedTopicList(DevicelistManager.s);
                DeviceViewModel.Instance.InitWithTopicsPairList(DevicelistManager.ModelPublishedTopics, DevicelistManager.ModelSubscribedTopics);
                DeviceViewModel.Instance.InitWithDeviceTopicMapList(DevicelistManager.k);
                DeviceViewModel.Instance.GetDeviceList();

                // Count goes into the first slot of the label and CountAll into the second,
                // matching the format used by the connection handlers.
                int deviceCount = DeviceViewModel.Instance.CountAll;
                int connCount = DeviceViewModel.Instance.Count;
                lblDeviceCount.Text = string.Format("({0} / {1})", connCount, deviceCount);
                Trace.WriteLine("DeviceCount = " + deviceCount + ", connCnt = " + connCount);

                this.BindingContext = DeviceViewModel.Instance;
                ListViewDevice.ItemsSource = DeviceViewModel.Instance;

                // InitMqtt is async void and is not awaited, so LoadData returns before the client
                // starts, and exceptions inside InitMqtt go to its own catch rather than the one
                // below.
                InitMqtt();
            }
            catch (Exception ex)
            {
                // A failing fetch or Init call skips every later step, including InitMqtt; the
                // error is only traced and the page keeps its earlier binding.
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Attaches the handlers that update the page, gives AWSMqtt its certificate, key and CA
        /// paths from AppConstant, and starts NetMessaging. Each call attaches the handlers again,
        /// so each additional call makes every handler run once more per event.
        /// </summary>
        async void InitMqtt()
        {
            try
            {
                NetMessaging.Instance.DataReceived += Instance_DataReceived;
                NetMessaging.Instance.DataSent += Instance_DataSent1;
                NetMessaging.Instance.Connected += Instance_Connected;
                NetMessaging.Instance.Disconnected += Instance_Disconnected;
                NetMessaging.Instance.ListViewReady += Instance_ListViewReady; ;

                AWSMqtt.Instance.Cert = AppConstant.MqttCert;
                AWSMqtt.Instance.Key = AppConstant.MqttKey;
                AWSMqtt.Instance.Ca = AppConstant.MqttCa;

                // If any of the three paths is null, all three files are fetched again: device
                // data is requested, the bucket and destination from the response define an S3
                // download, and the three files are saved to the AppConstant.Client* paths, which
                // then become the MQTT paths.
                if (AWSMqtt.Instance.Cert == null || AWSMqtt.Instance.Key == null || AWSMqtt.Instance.Ca == null)
                {
                    Debug.WriteLine("SubscriptionList/connectToServer devicesResponse is null!");

                    await DevicelistManager.GetDevices(AppConstant.User.UserId);
                    await DevicelistManager.GetDevicesResponse(AppConstant.User.UserId);

                    // The stopwatch starts after the two device requests, so it times only the
                    // downloads and the path updates.
                    System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    // Without a device response there is nothing to download, so the method
                    // returns here and NetMessaging.Start is not reached.
                    if (DevicelistManager.ResponseDevice == null)
                    {
                        Debug.WriteLine(nameof(DevicePage) + "  " + $"devicesResponse is null!");
                        return;
                    }
                    // The Subscription only carries the download location: Message holds the
                    // bucket, Topic holds the destination, and TopicType marks it as S3.
                    Subscription downloadSub = new Subscription();
                    downloadSub.Message = DevicelistManager.ResponseDevice.Response.S3.Bucket;
                    downloadSub.Topic = DevicelistManager.ResponseDevice.Response.S3.Destination;
                    downloadSub.TopicType = SubTopicType.SUB_AWS_S3;

                    IAWSS3 downloader = DependencyService.Get<IAWSS3>();
                    // The three downloads run one after another with the same arguments apart from
                    // the target path.
                    await downloader.Download(downloadSub, AppConstant.ClientCert, "*", true);
                    await downloader.Download(downloadSub, AppConstant.ClientKey, "*", true);
                    await downloader.Download(downloadSub, AppConstant.ClientCa, "*", true);

                    var certFilePath = AppConstant.ClientCert;
                    var keyFilePath = AppConstant.ClientKey;
                    var caFilePath = AppConstant.ClientCa;

                    // Storing the paths in AppConstant means a later call that finds them set
                    // skips the download and takes the else branch.
                    AppConstant.MqttCert = certFilePath;
                    AppConstant.MqttKey = keyFilePath;
                    AppConstant.MqttCa = caFilePath;

                    AWSMqtt.Instance.Cert = AppConstant.MqttCert;
                    AWSMqtt.Instance.Key = AppConstant.MqttKey;
                    AWSMqtt.Instance.Ca = AppConstant.MqttCa;

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    // Formats the elapsed time as hours, minutes, seconds and hundredths;
                    // Milliseconds / 10 gives the hundredths, so 1234 ms elapsed prints
                    // 00:00:01.23.
                    string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                            ts.Hours, ts.Minutes, ts.Seconds,
                            ts.Milliseconds / 10);
                    Debug.WriteLine("RunTime " + elapsedTime);
                }
                else
                {
                    // Assigns the same AppConstant values that were already set above the if.
                    AWSMqtt.Instance.Cert = AppConstant.MqttCert;
                    AWSMqtt.Instance.Key = AppConstant.MqttKey;
                    AWSMqtt.Instance.Ca = AppConstant.MqttCa;
                }

                // Start runs only after all three paths are set, whichever branch supplied them.
                NetMessaging.Instance.Start();
            }
            catch (Exception ex)
            {
                // Any exception from the awaited requests or downloads ends here and is only
                // traced, because nothing awaits this async void method.
                Trace.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Last value reported through OnSwitchToggled. CreateHeader copies it into the indicator,
        /// and AddSwitch into both the switch and the indicator; these are copies, not bindings, so
        /// a later change shows only after the header is rebuilt.
        /// </summary>
        bool BooleanValue;
        void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            BooleanValue = e.Value;
            Trace.WriteLine("BooleanValue = " + BooleanValue);
        }

        /// <summary>
        /// Segment 0 turns all connected devices off and segment 1 turns them on; any other index
        /// does nothing. When the shared list is empty, the page shows an alert asking the user to
        /// check device power instead.
        /// </summary>
        void OnSegmentedControlSelectionChanged1(object sender, Segmented.Control.SelectionChangedEventArgs e)
        {
            if (e.NewValue == 0)
            {
                if (List.Count() > 0)
                {
                    SwitchControl(false);

                    // After the requests are sent, the element named Switch is looked up and
                    // reloaded with "False" or "True" from Convert.ToString of the bool; if no
                    // such element is found, only a trace line is written.
                    ListViewReloadAt actionButton = ListViewDevice.FindByName<ListViewReloadAt>("Switch");
                    if (actionButton != null)
                        actionButton.Reload(Convert.ToString(false));
                    else
                        Trace.WriteLine("Can't find action Switch");
                }
                else
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The alert is queued on the main thread, and this handler returns without
                        // waiting for it.
                        await Shell.Current.DisplayAlert("Unobservable...", $"Please, Check Devices power", "OK");
                    });
                }
            }
            else if (e.NewValue == 1)
            {
                if (List.Count() > 0)
                {
                    // Same flow as segment 0, with true passed to SwitchControl and to the reload.
                    SwitchControl(true);

                    ListViewReloadAt actionButton = ListViewDevice.FindByName<ListViewReloadAt>("Switch");
                    if (actionButton != null)
                        actionButton.Reload(Convert.ToString(true));
                    else
                        Trace.WriteLine("Can't find action Switch");
                }
                else
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Shell.Current.DisplayAlert("Unobservable...", $"Please, Check Devices power", "OK");
                    });
                }
            }
        }
        /// <summary>
        /// Opens a rename popup for the selected row. When the part of the name before the first
        /// colon is "Request ID", only that part is used in the prompt; otherwise the full name is
        /// used. For example, "Request ID:42" gives "Enter new nickname for Request ID", and
        /// "Lamp:1" gives "Enter new nickname for Lamp:1". A null Name makes Split throw.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MessageList;
            Debug.WriteLine("Item = " + item?.Name);
            if (item != null)
            {
                string rid = item.Name.Split(':')[0];
                if (rid != "Request ID")
                {
                    rid = item.Name;
                }
                var popupPage = new NamingPage(
                    "Notification",
                    "Enter new nickname for " + rid,
                    item.Name,
                    null
                );
                // The popup reports a new nickname through NameEntered and a password through
                // PswdEntered; NameLen limits the name to DevicelistManager.MAX_LEN.
                popupPage.NameEntered += Pop_NameEntered;
                popupPage.NameLen = DevicelistManager.MAX_LEN;
                popupPage.PswdEntered += Pop_PswdEntered;
                // reset from HomePage.ItemTapped
                ((ListView)sender).SelectedItem = null;
                // Clearing the selection above lets the same row be chosen again; it raises
                // ItemSelected once more with a null item, which the null check ignores.
                popupPage.PreviousPage = this;
                // The modal push is started without awaiting, so the handler returns at once.
                _ = Navigation.PushModalAsync(popupPage);

            }
        }

        /// <summary>
        /// Shows an alert naming the pressed button's text. The sender must be a Button; otherwise
        /// the as-cast yields null and reading Text throws inside the queued lambda.
        /// </summary>
        private void Hyperlink_Event(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.DisplayAlert("Empty Button", string.Format("Please Press {0}", (sender as Button).Text), "OK");
                Debug.WriteLine("CustomButton hyper-link");
            });
        }

        /// <summary>
        /// Passes the nickname from the popup's event args, together with the user id, to
        /// DevicelistManager; the call's result is not used here.
        /// </summary>
        void Pop_NameEntered(object sender, EventArgs e)
        {
            var item = ((e as PopupPageEventArgs).Message);
            DevicelistManager.UpdateDevicelistbyNick(AppConstant.User.UserId, item);
        }

        /// <summary>
        /// Reads the popup message but only writes a debug line; nothing is stored.
        /// </summary>
        void Pop_PswdEntered(object sender, EventArgs e)
        {
            var item = ((e as PopupPageEventArgs).Message);
            Debug.WriteLine("Clicked [Password Button]");
        }

        /// <summary>
        /// Relies on a fixed view shape: the sender is an AbsoluteLayout whose parent Grid has the
        /// name Label at child 0 and a Label at child 1, and the sender's child 1 is a Grid whose
        /// first child is a Switch. Any other shape makes a cast throw.
        /// </summary>
        void Switch_Tapped(object sender, EventArgs args)
        {
            // ((Grid)sender.Children[1]).Parent is the tapped layout itself, so the trace and the
            // test below read the layout's own IsVisible.
            var ssID = ((Label)((Grid)((AbsoluteLayout)sender).Parent).Children[0]).Text; // row data = label
            Trace.WriteLine("isSwitch========== = " + ((AbsoluteLayout)((Grid)((AbsoluteLayout)sender).Children[1]).Parent).IsVisible);
            // While the layout is hidden, a tap flips the inner switch's IsEnabled. While it is
            // visible, a tap flips the row's second label's visibility and hides the layout.
            if (!((AbsoluteLayout)((Grid)((AbsoluteLayout)sender).Children[1]).Parent).IsVisible) // switchview (invisible)
            {
                if (!((Switch)((Grid)((AbsoluteLayout)sender).Children[1]).Children[0]).IsEnabled)
                {
                    ((Switch)((Grid)((AbsoluteLayout)sender).Children[1]).Children[0]).IsEnabled = true;
                }
                else
                {
                    ((Switch)((Grid)((AbsoluteLayout)sender).Children[1]).Children[0]).IsEnabled = false;
                }
            }
            else
            {
                ((Label)((Grid)((AbsoluteLayout)sender).Parent).Children[1]).IsVisible = !((Label)((Grid)((AbsoluteLayout)sender).Parent).Children[1]).IsVisible;
                ((AbsoluteLayout)((Grid)((AbsoluteLayout)sender).Children[1]).Parent).IsVisible = !((AbsoluteLayout)((Grid)((AbsoluteLayout)sender).Children[1]).Parent).IsVisible;
            }
            // ssID holds the row's name label text read at the top.
            Trace.WriteLine(ssID + " is selected");
        }

        /// <summary>
        /// Builds the list header as a four-column grid: a Name label, a layout with a switch over
        /// an activity indicator, an empty right-aligned label and an arrow image. The third column
        /// takes 20 star units against 1 each for the first two, so 220 units of free width split
        /// into 10, 10 and 200, after the fixed 10-unit fourth column and the padding.
        /// </summary>
        async void CreateHeader() // one time
        {
            ListViewDevice.Header = new ContentView
            {
                Content = new Grid
                {

                    Padding = new Thickness(10, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = new GridLength(20, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(10) }
                    },
                    Children =
                    {
                        new Label {Text = "Name", TextColor = Color.Black}, // 0
                        {
                            new AbsoluteLayout //1
                            {
                                // All four components are 0, so the layout's background is fully
                                // transparent.
                                BackgroundColor = new Color(0, 0, 0, 0),
                                GestureRecognizers =
                                {
                                    new TapGestureRecognizer
                                    {
                                        NumberOfTapsRequired = 1,
                                    }
                                },
                                Children =
                                {
                                    {
                                        new Switch //0
                                        {
                                            // Here the switch always starts off and disabled,
                                            // whatever BooleanValue holds; AddSwitch is the
                                            // variant that sets IsToggled from it.
                                            IsToggled = false,
                                            IsEnabled = false,
                                            HorizontalOptions = LayoutOptions.Center,
                                            ThumbColor = new Color(0.69, 0.76, 0.87, 1),
                                            OnColor = new Color(0.14, 0.67, 0.22, 1),
                                            Scale = 1.3,
                                        },
                                        new Rectangle(1.0, 1.0, 1.0, 1.0),
                                        AbsoluteLayoutFlags.All
                                    },
                                    {
                                        new ActivityIndicator //1
                                        {
                                            // Both children use proportional bounds (1, 1, 1, 1):
                                            // width and height equal the layout's, and x = 1 ×
                                            // (layout width − child width) = 0, so the switch and
                                            // indicator overlap across the whole layout, and this
                                            // margin shifts the indicator 30 units right.
                                            Margin = new Thickness(30, 0, 0, 0),
                                            Color = new Color(0.14, 0.67, 0.22, 1),
                                            IsVisible = BooleanValue,
                                            IsRunning = BooleanValue,
                                            BackgroundColor = new OnPlatform<Color>
                                            {
                                                iOS = new Color(0,0,0,0),
                                                Android = new Color(0,0,0,0)
                                            },
                                        },
                                        new Rectangle(1.0, 1.0, 1.0, 1.0),
                                        AbsoluteLayoutFlags.All
                                    },
                                }
                            },
                            1, 0
                        },
                        {
                            new Label {
                                // Label with no text, right-aligned in the wide third column;
                                // AddSwitch's version shows "Updated".
                                HorizontalTextAlignment = TextAlignment.End},
                            2, 0
                        },
                        {
                            new Image {
                                // Arrow image in the fixed 10-unit fourth column, drawn at 1.2
                                // times its laid-out size.
                                Source = "arrows.png",
                                Aspect = Aspect.AspectFit,
                                Scale = 1.2
                            },
                            3, 0
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Replaces the header with a new ContentView on every call. It differs from CreateHeader
        /// in three ways: the switch is toggled to BooleanValue and explicitly visible, the third
        /// column reads "Updated", and the switch layout has no background color set.
        /// </summary>
        async void AddSwitch()
        {
            ListViewDevice.Header = new ContentView
            {
                Content = new Grid
                {
                    Padding = new Thickness(10, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = new GridLength(20, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(10) }
                    },
                    Children =
                    {
                        new Label {
                            Text = "Name",
                            TextColor = Color.Black
                        }, // 0
                        {
                            new AbsoluteLayout //1
                            {
                                GestureRecognizers =
                                {
                                    new TapGestureRecognizer
                                    {
                                        NumberOfTapsRequired = 1,
                                    }
                                },
                                Children =
                                {
                                    {
                                        new Switch //0
                                        {
                                            // IsToggled copies BooleanValue at build time, so the
                                            // header switch shows the last state from
                                            // OnSwitchToggled; it stays disabled, so it cannot be
                                            // toggled from the header.
                                            IsVisible = true,
                                            IsToggled = BooleanValue,
                                            IsEnabled = false,
                                            HorizontalOptions = LayoutOptions.Center,
                                            ThumbColor = new Color(0.69, 0.76, 0.87, 1),
                                            OnColor = new Color(0.14, 0.67, 0.22, 1),
                                            Scale = 1.3,
                                        },
                                        new Rectangle(1.0, 1.0, 1.0, 1.0),
                                        AbsoluteLayoutFlags.All
                                    },
                                    {
                                        new ActivityIndicator //1
                                        {
                                            // The indicator is visible and spinning only if
                                            // BooleanValue was true when this header was built.
                                            Margin = new Thickness(30,0,0,0), // left
                                            Color = new Color(0.14, 0.67, 0.22, 1),
                                            IsVisible = BooleanValue,
                                            IsRunning = BooleanValue,
                                            BackgroundColor = new OnPlatform<Color>
                                            {
                                                iOS = new Color(0,0,0,0),
                                                Android = new Color(0,0,0,0)
                                            },
                                        },
                                        new Rectangle(1.0, 1.0, 1.0, 1.0),
                                        AbsoluteLayoutFlags.All
                                    }
                                }
                            },
                            1, 0
                        },
                        {
                            new Label {
                                // Column title over the rows' UpdateTime values.
                                Text = "Updated",
                                HorizontalTextAlignment = TextAlignment.End
                            },
                            2, 0
                        },
                        {
                            new Image {
                                Source = "arrows.png",
                                Aspect = Aspect.AspectFit,
                                Scale = 1.2
                            },
                            3, 0
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds a row template for switch entries, bound by name to Name, BooleanValue,
        /// Switching1 and UpdateTime. SwitchControl sets BooleanValue and Switching1 on items, and
        /// these changes reach a shown row only if the item raises property change notifications.
        /// </summary>
        DataTemplate CreateSwitchItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Every row created from the template gets its own recognizer, routed to
                // Switch_Tapped.
                tapGesture.Tapped += Switch_Tapped;

                var deviceSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.Center,
                    ThumbColor = Color.FromRgb(176, 196, 222),
                    OnColor = Color.FromRgb(35, 172, 56),
                    Scale = 1.3
                };
                // The switch is disabled at creation, so the user cannot flip it directly; its
                // position follows the item's BooleanValue.
                deviceSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");

                var switchingIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(30, 0, 0, 0),
                    Color = Color.FromRgb(35, 172, 56),
                    BackgroundColor = new OnPlatform<Color>
                    {
                        iOS = new Color(0, 0, 0, 0),
                        Android = new Color(0, 0, 0, 0)
                    }
                };
                // The indicator is visible and spins while Switching1 is true; SwitchControl sets
                // it to true for each device it sends a request to.
                switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
                switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");

                var switchLayout = new AbsoluteLayout
                {
                    BackgroundColor = new Color(0, 0, 0, 0),
                    GestureRecognizers = { tapGesture },
                    Children =
                    {
                        { deviceSwitch, new Rectangle(1.0, 1.0, 1.0, 1.0), AbsoluteLayoutFlags.All },
                        { switchingIndicator, new Rectangle(1.0, 1.0, 1.0, 1.0), AbsoluteLayoutFlags.All }
                    }
                };

                var updateLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                // The third column shows the item's UpdateTime, right-aligned to sit under the
                // header's "Updated" title.
                updateLabel.SetBinding(Label.TextProperty, "UpdateTime");

                // Rows use a fixed 140-unit third column, while both headers use 20 star units
                // there.
                return new ViewCell
                {
                    StyleId = "SwitchView",
                    View = new Grid
                    {
                        Padding = new Thickness(10, 0),
                        VerticalOptions = LayoutOptions.Center,
                        RowSpacing = 0,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = GridLength.Star },
                            new ColumnDefinition{ Width = GridLength.Star },
                            new ColumnDefinition{ Width = new GridLength(140) },
                            new ColumnDefinition{ Width = new GridLength(10) }
                        },
                        Children =
                        {
                            { nameLabel, 0, 0 },
                            { switchLayout, 1, 0 },
                            { updateLabel, 2, 0 },
                            {
                                new Image {
                                    Source = "arrows.png",
                                    Aspect = Aspect.AspectFit,
                                    Scale = 1.2
                                },
                                3, 0
                            }
                        }
                    }
                };
            });
        }

        /// <summary>
        /// Row template for value entries: the same four columns as the switch row, but the second
        /// column shows FullValue in bold centered text, and the row has no tap handling.
        /// </summary>
        DataTemplate CreateValueItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(35, 172, 56),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Shows the item's FullValue property as the reading for the row.
                valueLabel.SetBinding(Label.TextProperty, "FullValue");

                var updateLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                updateLabel.SetBinding(Label.TextProperty, "UpdateTime");

                return new ViewCell
                {
                    View = new Grid
                    {
                        Padding = new Thickness(10, 0),
                        VerticalOptions = LayoutOptions.Center,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = GridLength.Star },
                            new ColumnDefinition{ Width = GridLength.Star },
                            new ColumnDefinition{ Width = new GridLength(140) },
                            new ColumnDefinition{ Width = new GridLength(10) }
                        },
                        Children =
                        {
                            { nameLabel, 0, 0 },
                            { valueLabel, 1, 0 },
                            { updateLabel, 2, 0 },
                            {
                                new Image {
                                    Source = "arrows.png",
                                    Aspect = Aspect.AspectFit,
                                    Scale = 1.2
                                },
                                3, 0
                            }
                        }
                    }
                };
            });
        }
    }
}
