/*
 * Answers the administration UI's host callbacks. Login and option requests go over a named-pipe
 * channel when a host address was given, and otherwise to the local options file. Option reads and
 * writes also fall back to the local file when the remote call throws.
 */
using System;
using System.ServiceModel;
using System.Threading;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using Interop.UiControllerSystem;

namespace SystemBuilder
{
    class UiSystemAdministrationHost : IUiSystemAdministrationHost
    {
        private ISystemBuilderHost _host;

        public UiSystemAdministrationHost(string hostAddress)
        {
            if (!string.IsNullOrEmpty(hostAddress))
            {
                // Create binary channel
                ChannelFactory<ISystemBuilderHost> callbackFactory =
                    new ChannelFactory<ISystemBuilderHost>(new NetNamedPipeBinding(),
                    new EndpointAddress("net.pipe://localhost/" + hostAddress + "/SystemBuilderHost"));
                // The channel is created but not explicitly opened here. For an empty address it
                // stays null, which makes GetLoginInfo throw and sends the option methods to the
                // local file.
                _host = callbackFactory.CreateChannel();
            }
        }


        #region IUiSystemAdministrationHost Members

        public void GetLoginInfo(uint netscanId, out string userName, out string password, out string alias, out string location, out int uid)
        {
            if (_host == null)
            {
                throw new ApplicationException("Not connected to host");
            }

            uid = -1;
            _host.GetLoginInfo(netscanId, out userName, out password, out alias, out location, out uid);
        }

        public string GetAppLanguage(int countryCode)
        {
            string currentCulture = Thread.CurrentThread.CurrentUICulture.Name;

            if (countryCode == 0)
            {
                // A country code of 0 keeps only the language part, so en-US becomes en; any other
                // code returns the full culture name.
                currentCulture = currentCulture.Split(new char[] { '-' })[0];
            }
            return currentCulture;
        }

        public string GetOption(string section, string key)
        {
            if (_host != null)
            {
                try
                {
                    // A null remote value becomes an empty string; an exception is logged and the
                    // local file is read instead.
                    return _host.GetOption(section, key) ?? "";
                }
                catch (Exception e)
                {
                    ApplicationLogger.LogException(e);
                }
            }

            return Options.GetValue(section, key) as string ?? "";
        }

        public void SetOption(string section, string key, string value)
        {
            if (_host != null)
            {
                try
                {
                    _host.SetOption(section, key, value);
                }
                catch (Exception e)
                {
                    ApplicationLogger.LogException(e);
                    // A failed remote write is logged and then stored in the local file instead.
                    Options.SetValue(section, key, value);
                }
            }
            else
            {
                Options.SetValue(section, key, value);
            }
        }
        #endregion

    }
}
