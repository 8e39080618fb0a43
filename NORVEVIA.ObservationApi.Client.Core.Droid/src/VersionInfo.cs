/*
 * Reads the app version once into the static CurrentVersion and parses its major, minor and sprint
 * numbers. IsGreaterThan then compares the running version against given numbers, while the
 * database version is a constant.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class VersionInfo
    {
        //NOTE: Remember to reset DB version when releasing (last released DB version)
        private const int CurrentDB = 4;

        private readonly int _major, _minor, _sprint;
        private readonly string _versionString;
        private readonly int _dbVersion;

        public VersionInfo()
        {
            // Android uses the version string, and other platforms use the build string.
            _versionString = DeviceInfo.Platform == DevicePlatform.Android ? AppInfo.VersionString : AppInfo.BuildString;

            var split = _versionString.Split('.');

            if (split != null && split.Count() > 3)
            {
                _major = int.Parse(split[0]);
                _minor = int.Parse(split[1]);
                _sprint = int.Parse(split[3]);
            }
            else
            {
                _major = _minor = _sprint = 0;
            }

            _dbVersion = CurrentDB;
        }

        static readonly string CurrentPostfix =
            $"(Debug build: {File.GetCreationTime(Assembly.GetExecutingAssembly().Location)})";

        public static readonly VersionInfo CurrentVersion = new VersionInfo();

        // Read-only idiom
        public string VersionString => _versionString;
        public int DBVersion => _dbVersion;

        public bool IsGreaterThan(int major)
        {
            return Compare(major, _major) < 0;
        }

        public bool IsGreaterThan(int major, int minor)
        {
            var res = Compare(major, _major);
            if (res != 0)
                return res < 0;

            return Compare(minor, _minor) < 0;
        }

        public bool IsGreaterThan(int major, int minor, int sprint)
        {
            var res = Compare(major, _major);
            if (res != 0)
                return res < 0;

            res = Compare(minor, _minor);
            if (res != 0)
                return res < 0;

            return Compare(sprint, _sprint) < 0;
        }

        /// <summary>
        /// Returns 1, 0 or -1. IsGreaterThan is true when the argument is below the stored value.
        /// For a stored 2.5, IsGreaterThan(2, 4) finds the majors equal and 4 below 5, so the
        /// result is true.
        /// </summary>
        private static int Compare(int value, int targetValue)
        {
            return (value > targetValue) ? 1 : ((value >= targetValue) ? 0 : -1);
        }
    }
}
