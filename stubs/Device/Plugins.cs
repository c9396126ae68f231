// Stand-in for the Xamarin plugins (Connectivity, Geolocator, DeviceInfo, CurrentActivity), Xamarin.Essentials
// (Preferences kept in the app's data folder, Clipboard) and Xamarin.InAppBilling with the phone's Play store,
// which answers unpaid: connecting works, a purchase never goes through unless a test's own call sets
// PlayStore.Sells, and consuming finds nothing that was not bought.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Device;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected
        {
            get { return Phone.Current.Network; }
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public class CrossGeolocator
    {
        public static IGeolocator Current
        {
            get { return Phone.Current.Geolocator; }
        }
    }

    // The phone's GPS: the launcher's `location LAT LON` reports a position while the app listens.
    class Geolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; }
        /// <summary>
        /// Fixed to true here; the plugin asks the device whether a location provider exists.
        /// </summary>
        public bool IsGeolocationAvailable { get { return true; } }
        public bool IsGeolocationEnabled { get { return Phone.Current.Gps; } }
        public bool IsListening { get; private set; }
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// The minimum time, minimum distance and heading flag are ignored, as is DesiredAccuracy,
        /// so each Move while listening reports a position; the plugin hands these values to the
        /// platform's location updates.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading)
        {
            IsListening = true;
            Phone.Current.Report("gps: listening");
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            Phone.Current.Report("gps: stopped");
            return Task.FromResult(true);
        }

        internal void Move(double latitude, double longitude)
        {
            if (IsListening)
                PositionChanged?.Invoke(this, new PositionEventArgs(new Position { Latitude = latitude, Longitude = longitude }));
        }
    }
}

namespace Plugin.DeviceInfo
{
    public enum Platform
    {
        Android,
    }

    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        public Platform Platform { get { return Platform.Android; } }
        public string Model { get { return Phone.Current.Model; } }
        public string Version { get { return Phone.Current.Version; } }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity { get; set; }
    }
}

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static Android.Content.ISharedPreferences Shared
        {
            get { return Phone.Current.Application.GetSharedPreferences(Phone.Current.Package + ".xamarinessentials", Android.Content.FileCreationMode.Private); }
        }

        public static string Get(string key, string defaultValue)
        {
            return Shared.GetString(key, defaultValue);
        }

        public static void Set(string key, string value)
        {
            Shared.Edit().PutString(key, value).Commit();
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// Only reports the text and stores nothing, whereas Essentials puts it on the system
        /// clipboard.
        /// </summary>
        public static Task SetTextAsync(string text)
        {
            Phone.Current.Report("clipboard: " + text);
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.InAppBilling
{
    public class ItemType
    {
        public const string InApp = "inapp";
    }

    public enum InAppBillingErrorType
    {
        BillingNotSupported,
    }

    public class Purchase
    {
        public string OrderId { get; set; }
        public string PackageName { get; set; }
        public string ProductId { get; set; }
        public long PurchaseTime { get; set; }
        public int PurchaseState { get; set; }
        public string DeveloperPayload { get; set; }
        public string PurchaseToken { get; set; }
    }

    // The phone's Play store.
    public class PlayStore
    {
        // Google Play's BILLING_RESPONSE_RESULT_ERROR.
        internal const int ResponseError = 6;

        /// <summary>Only a test sets this: then purchases go through.</summary>
        public bool Sells { get; set; }

        internal readonly List<Purchase> Purchases = new List<Purchase>();
    }

    public class InAppBillingHandler
    {
        public event Action<int, Purchase, string, string> OnProductPurchased;
        public event Action<int, string> OnProductPurchasedError;
        public event Action OnUserCanceled;

        /// <summary>
        /// Answers at once inside this call, with no purchase screen and no way to cancel, so
        /// OnUserCanceled is never raised; the real handler starts Play's purchase flow and reports
        /// its result later.
        /// </summary>
        public void BuyProduct(string sku, string itemType, string payload)
        {
            var store = Phone.Current.Store;
            Phone.Current.Report("billing: buy " + sku + " (" + itemType + ")");
            if (!store.Sells)
            {
                OnProductPurchasedError?.Invoke(PlayStore.ResponseError, sku);
                return;
            }
            var purchase = new Purchase { OrderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 12), PackageName = Phone.Current.Package, ProductId = sku, PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), DeveloperPayload = payload, PurchaseToken = Guid.NewGuid().ToString("N") };
            store.Purchases.Add(purchase);
            // The signature argument is empty, where Play passes a signature of the purchase data.
            OnProductPurchased?.Invoke(0, purchase, System.Text.Json.JsonSerializer.Serialize(purchase), "");
        }

        public bool ConsumePurchase(string token)
        {
            bool found = Phone.Current.Store.Purchases.RemoveAll(p => p.PurchaseToken == token) > 0;
            Phone.Current.Report("billing: " + (found ? "consumed " : "no purchase to consume for ") + token);
            return found;
        }
    }

    public class InAppBillingServiceConnection
    {
        public InAppBillingServiceConnection(Android.App.Activity activity, string publicKey)
        {
            PublicKey = publicKey;
        }

        internal string PublicKey { get; }
        public bool Connected { get; private set; }
        public InAppBillingHandler BillingHandler { get; } = new InAppBillingHandler();
        public event Action OnConnected;
        public event Action<InAppBillingErrorType, string> OnInAppBillingError;

        public void Connect()
        {
            Phone.Current.Post(() =>
            {
                if (!Phone.Current.PlayServices)
                {
                    OnInAppBillingError?.Invoke(InAppBillingErrorType.BillingNotSupported, "Google Play services are missing");
                    return;
                }
                Connected = true;
                Phone.Current.Report("billing: connected with key " + PublicKey);
                OnConnected?.Invoke();
            });
        }

        public void Disconnect()
        {
            Connected = false;
            Phone.Current.Report("billing: disconnected");
        }
    }
}
