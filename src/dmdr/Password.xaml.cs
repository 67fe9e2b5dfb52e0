/*
 * Password dialog that checks the current account's password against a remote auth service. The
 * user name box is fixed to the account's unit code. On OK the password is MD5-hashed and put into
 * a JSON payload, which goes through Common.Sendmm and Common.PostSend; the JSON reply decides the
 * result passed to OnOKHandler. ChangeTextEvent is raised when the window closes and when cancel
 * is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.JTableLibUnity.MessageBoxX;
using Beldevo.Year_2021_Rep.Unity;
using Newtonsoft.Json;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    /// <summary>
    /// password.xaml 的交互逻辑
    /// </summary>
    public partial class Password : Window
    {
        public event Action<object, bool> OnOKHandler;


        public event ChangeTextHandler ChangeTextEvent;

        public Password()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            textBox1.IsEnabled = false;

            // Unit code 00 uses the fixed user name jyb; the box is disabled so the name can't be
            // edited.
            if (UserContext.Instance.Account.DWDM == "00")
            {
                textBox1.Text = "jyb";
            }
            else
            {
                textBox1.Text = UserContext.Instance.Account.DWDM;
            }
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            StrikeEvent();
        }

        /// <summary>
        /// 触发事件
        /// </summary>
        private void StrikeEvent()
        {
            if (ChangeTextEvent != null)
            {
                ChangeTextEvent();
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

            // Only empty strings are rejected; a password of spaces is still sent.
            if (passwordBox1.Password == "" || textBox1.Text == "")
            {
                MessageBox.Show("请输入密码！");
                return;
            }
            string pass = passwordBox1.Password;
            // The service receives the lower-cased MD5 result; the plain password is kept in
            // Gloab.Login only after a successful check.
            string passwordMd5 = Common.GetMd5(pass).ToLower();
            // Any exception from sending, parsing the reply or the handler shows the same generic
            // failure message.
            try
            {
                // The timestamp field carries a new GUID on each request.
                string sendParameter = "{\"unitNumber\":\"" + UserContext.Instance.Account.DWDM + "\",\"password\":\"" + passwordMd5 + "\",\"userName\":\"" + textBox1.Text + "\",\"timestamp\":\"" + System.Guid.NewGuid().ToString() + "\"}";
                string request = Common.Sendmm(sendParameter);
                string response = Common.PostSend(Gloab.interfaceurl + "user/userAuth?", request);
                Common.getreturn1 authResult = JsonConvert.DeserializeObject<Common.getreturn1>(response);
                // On success the window closes before OnOKHandler runs; on failure it stays open.
                // OnOKHandler is called without a null check, so a subscriber must be attached.
                if (authResult.success)
                {
                    Gloab.Login = pass;
                    this.Close();
                    OnOKHandler(this, true);
                }
                else
                {
                    OnOKHandler(this, false);
                }

            }
            catch (Exception)
            {
                MessageBox.Show("登录失败！");
            }

        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the window and then raises ChangeTextEvent directly.
            Close();
            StrikeEvent();
        }


    }
}
