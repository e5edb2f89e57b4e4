/*
 * Holds shared service base addresses and map projection limits, plus minimal observer interfaces.
 */
namespace Mapbox.Utils {
    public static class Constants {
        public const string BaseAPI = "https://api.mapbox.com/";
        public const string EventsAPI = "https://events.mapbox.com/";
        /// <summary>
        /// Web Mercator limits: latitude is cut at about 85.0511 degrees so the map is square, and
        /// WebMercMax is that square's half-width in meters.
        /// </summary>
        public const double LatitudeMax = 85.0511;
        public const double LongitudeMax = 180d;
        public const double WebMercMax = 2.0037508342789244e+07;
        public const float EpsilonFloatingPoint = 1e-05f;
    }

    public interface IObservable<T> {
        void Subscribe(IObserver<T> observer);
        void Unsubscribe(IObserver<T> observer);
    }

    public interface IObserver<T> {
        void OnNext(T next);
    }
}
