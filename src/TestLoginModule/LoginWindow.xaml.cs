using System;
using System.Windows;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;

namespace lansaTor.TestLoginModule
{
    /// <summary>
    /// Test login for a start without launch argument: asks for session id, account id and user
    /// name, then LoginSuccessWindow creates or joins a meeting. Cancelling either window ends the
    /// program.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LoginWindow));
        private static LoginWindow instance;
        private static readonly object lockObject = new object();

        private Action<RpcParam> _onLogin;
        private bool _loggedIn;

        private LoginWindow()
        {
            InitializeComponent();
        }

        public static LoginWindow Instance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new LoginWindow();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Returns once a meeting has been created or joined (onLogin has the RpcParam by then).
        /// </summary>
        public void ShowDialog(Action<RpcParam> onLogin)
        {
            _onLogin = onLogin;
            var app = (App)Application.Current;
            // No window is left open between these windows and the main window; with the default
            // mode closing them would shut the application down.
            var shutdownMode = app.ShutdownMode;
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (ShowDialog() == true)
            {
                LoginSuccessWindow.Instance.ShowDialog();
            }
            app.ShutdownMode = shutdownMode;

            if (!_loggedIn)
            {
                Log.Info("测试登录已取消，退出程序");
                app.Exit();
            }
        }

        /// <summary>
        /// 创会/加会成功：把拉起参数交给回调并关闭创会/加会窗口
        /// </summary>
        internal void Login(RpcParam rpcParam)
        {
            _loggedIn = true;
            _onLogin(rpcParam);
            LoginSuccessWindow.Instance.Close();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            var sessionId = sessionIdTextBox.Text.Trim();
            var userName = userNameTextBox.Text.Trim();
            if (sessionId.Length == 0 || userName.Length == 0 || !long.TryParse(accountIdTextBox.Text.Trim(), out var accountId))
            {
                MessageBox.Show("请填写会话ID、账号ID（数字）和用户名", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var launcher = TestLauncher.GetInstance();
            launcher.SetSessionId(sessionId);
            launcher.SetAccountId(accountId);
            launcher.SetUserName(userName);
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
