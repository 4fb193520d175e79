using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Service.Data;
using AViewer.Tools;
using AViewer.Views;
using AViewer.Views.Model;
using CALRONOR.Tools;
using Syncfusion.Licensing;
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;

namespace AViewer
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// App.xaml 的构造函数
        /// </summary>
        public App()
        {
            // Syncfusion controls need the license registered before any of them are created, so
            // it happens in the constructor, ahead of Startup.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            Syncfusion.SfSkinManager.SfSkinManager.ApplyStylesOnApplication = true;
        }

        /// <summary>
        /// 程序启动事件
        /// 检查数据库，读取配置信息，设置用户信息，
        /// 判断是否需要显示  欢迎窗口 或 查看已签名文件窗口 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 添加启动参数
            for (int i = 0; i < e.Args.Length; i++)
                AppData.AppStartupArgs.Add(e.Args[i]);

            AppDBDAL appDBDAL = new AppDBDAL();
            // Checked before ReadConfig so the configuration read below finds its tables; the
            // result only decides whether default watermark settings are inserted.
            bool isNewDb = appDBDAL.CheckDatabase();        // 检查是否存在数据库

            // Must run before any window is shown: it merges the language dictionary that the
            // error notice below reads from Current.Resources.
            ReadConfig();         // 获取配置信息

            // 在新建数据库的情况下，添加默认水印设置信息
            if (isNewDb)
            {
                WaterMarkSettingDAL waterMarkSettingDAL = new WaterMarkSettingDAL();
                waterMarkSettingDAL.InsertDefault();
            }

            // Runs before ShowWindow and before the certificate check, both of which read
            // AppData.AppUser.
            SetUser();            // 设置用户信息

            // 在后台异步，记录在线用户，检查客户端版本
            BackgroundAction.RecordLiveUserAndCheckAppVersion();

            // 显示窗口
            ShowWindow();

            // 检测当前用户证书是否存在，若不存在则提示
            if (!string.IsNullOrEmpty(AppData.AppUser.UserChainID))
            {
                // Only checked once a chain ID exists; a null result shows an error notice but
                // startup goes on with the window already open.
                X509Certificate2 testCert = CALRONOR.Tools.Cryptography.CAUtil.GetCertificateFromStore(AppData.AppUser.UserChainID, AppData.AppCertificateName);
                if (testCert == null)
                    Helper.ShowNoticeOK(null, Current.Resources["Text.Error"].ToString(), Current.Resources["Text.Error.CurrentUserError"].ToString(), "ok");
            }
        }

        /// <summary>
        /// 获取硬件摘要信息，获取已注册用户
        /// </summary>
        private void SetUser()
        {

            string assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            UserDAL userDAL = new UserDAL();

            // AppUser is dereferenced right after, so GetRegistedUser must return an object even
            // when no user is registered.
            AppData.AppUser = userDAL.GetRegistedUser();
            AppData.AppUser.UsingMAC = Helper.GetMachingInfo();
            AppData.AppUser.UserAppID = AppData.AppID;
            AppData.AppUser.UserAppVersion = new Version(assemblyVersion.Substring(0, assemblyVersion.LastIndexOf('.')));
        }

        /// <summary>
        /// 读取配置信息，并进行赋值操作
        /// </summary>
        private void ReadConfig()
        {
            AppConfigDAL appConfigDAL = new AppConfigDAL();
            AppData.Configs = new Configs(appConfigDAL.SelectAll());

            // Selects Resources\UIText_<AppLanguage>.xaml; an AppLanguage value with no matching
            // file makes LoadComponent throw during startup.
            string appLanguage = AppData.Configs["AppLanguage"].ToString();
            //  切换数据字典
            ResourceDictionary dict = (ResourceDictionary)LoadComponent(new Uri("Resources\\UIText_" + appLanguage + ".xaml", UriKind.Relative));
            Current.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        private void ShowWindow()
        {
            Window window;
            BaseModel model;

            // Any launch argument, taken as a document to open, goes to the viewer; with no
            // arguments the welcome screen is shown.
            if (AppData.AppStartupArgs.Count > 0)
            {
                window = new MainViewer();
                model = new MainViewerModel(window);
            }
            else
            {
                window = new Wellcome();
                model = new WellcomeModel(window);
            }

            window.DataContext = model;
            window.Show();
        }

        /// <summary>
        /// 应用程序关闭执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Exit handler; the call is not awaited, so the process may end before it completes.
            Helper.TryUpdataAndCloseAppAsync();
        }

        /// <summary>
        /// Holds the last exception that was logged, so the same exception raised again is not
        /// written to the log twice.
        /// </summary>
        private Exception lastLoggedException;
        /// <summary>
        /// 未处理异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // 强制垃圾回收
            GC.Collect();

            // 等待终结器执行完毕
            GC.WaitForPendingFinalizers();

            // 再次垃圾回收
            GC.Collect();

            // Marking the exception handled keeps the application running instead of letting WPF
            // terminate it.
            e.Handled = true;  // 设置为true表示已经处理了这个异常
            if (e.Exception != lastLoggedException)
            {
                lastLoggedException = e.Exception;
                // 记录Catch日志
                Logger.WriteLog("产生未处理异常", e.Exception.Message, e.Exception.StackTrace);
            }
        }
    }
}
