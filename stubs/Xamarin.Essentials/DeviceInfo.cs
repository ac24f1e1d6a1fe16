// Stand-in for Xamarin.Essentials' DeviceInfo: the app runs on a virtual Android phone here.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Model, Manufacturer, VersionString and DeviceType are fixed here, whereas Xamarin.Essentials
    /// reads them from the running device.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Model => "Virtual Phone";

        public static string Manufacturer => "Generic";

        public static string Name => System.Environment.MachineName;

        public static string VersionString => "10";

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => name;
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }
}
