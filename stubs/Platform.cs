// Stand-in for the host platform (the robot simulation host's API, which cannot be had here): its
// start and stop do nothing, and its logger writes to standard error.
using System;

namespace ABB.Robotics.RobotStudio
{
    public static class RobotStudioAPI
    {
        public static void Initialize()
        {
        }

        public static void Shutdown()
        {
        }
    }
}

namespace RobotStudio.Services.RobApi.Desktop
{
    public static class RobPlatformDesktopInit
    {
        public static void Initialize()
        {
        }
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        public static void LogInfo(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}
