using UnityEngine;
using System.Collections;

public class LocationService : MonoBehaviour
{

    public class Location
    {

        public float latitude = 0;
        public float longitude = 0;

        public Location()
        {

        }

        public Location(float _latitude, float _longitude)
        {
            this.latitude = _latitude;
            this.longitude = _longitude;
        }


        /// <summary>
        /// Always asks for kilometres, so every distance and label built from it is in kilometres.
        /// </summary>
        public double Distance(Location target)
        {
           
            return distance(this.latitude, this.longitude, target.latitude, target.longitude, 'K');
           
        }

        public string DistanceToString(Location target)
        {
            var v = this.Distance(target);
            var tempStr = "";
            // v is in kilometres. For example, 0.5 becomes "500.00" with the first suffix, 12.3
            // keeps four decimals, and from 10000 up the value is counted in ten-thousands, so
            // 12345 becomes (int)1.2345 = 1.
            if (v < 1)
            {
                tempStr = (v * 1000).ToString("F2")+"米";
            }
            else if (v <10000)
            {
                tempStr =(v).ToString("F4")+"千米";
            }
            else 
            {
                v = (int)(v * 0.0001);
                tempStr = v+"万千米";
            }
            return tempStr;
        }


        /// <summary>
        /// Great-circle distance by the spherical law of cosines. The cosine of the central angle
        /// is turned into degrees, then scaled at 60 × 1.1515 ≈ 69.09 statute miles per degree.
        /// </summary>
        private double distance(float lat1, float lon1, float lat2, float lon2, char unit)
        {
            double theta = lon1 - lon2;
            double dist = System.Math.Sin(deg2rad(lat1)) * System.Math.Sin(deg2rad(lat2)) + System.Math.Cos(deg2rad(lat1)) * System.Math.Cos(deg2rad(lat2)) * System.Math.Cos(deg2rad(theta));
            // Rounding can push the cosine of two equal points just above 1.
            dist = System.Math.Acos(System.Math.Min(dist, 1));
            dist = rad2deg(dist);
            dist = dist * 60 * 1.1515;
            // 'K' converts to kilometres, so one degree of arc is about 111.19 km. 'N' gives
            // nautical miles, and any other character leaves statute miles.
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            return (dist);
        }

 

        private double deg2rad(double deg)
        {
            return (deg * System.Math.PI / 180.0);
        }

        private double rad2deg(double rad)
        {
            return (rad / System.Math.PI * 180.0);
        }

    }


    /// <summary>
    /// Set by Awake; the static methods reach the cached location and start coroutines through it.
    /// </summary>
    public static LocationService I = null;
    private Location location = null;

    /// <summary>
    /// Returns "0,0" when no instance exists. Otherwise it returns the cached reading, which stays
    /// 0,0 until a Request callback has run.
    /// </summary>
    public static string GetLocation()
    {
        if (I == null)
        {
            return "0,0";
        }
        // Produces the same "lat,lng" form that GetDistanceString splits on the comma, with a
        // decimal point whatever the device's language.
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", I.location.latitude, I.location.longitude);
    }

    void Awake()
    {     
        I = this;
        DontDestroyOnLoad(this);       
        location = new Location(0f, 0f);
    }

    /// <summary>
    /// The cached fields change later, when the coroutine succeeds, not when this method returns.
    /// </summary>
    public static void Request()
    {
        I.StartCoroutine(I.IStart((float lat, float lng) =>
        {
            I.location.latitude = lat;
            I.location.longitude = lng;
        }));
    }

    /// <summary>
    /// Hands the reading to the caller instead of caching it.
    /// </summary>
    public static void RequestLocation(System.Action<float, float> callback)
    {
        if (I == null)
        {
            Debug.LogError("Has no location service!");
            return;
        }
        I.StartCoroutine(I.IStart(callback));
    }

    public static string GetDistanceString(string tar)
    {
        string[] str = tar.Split(',');
       Debug.LogError(" " +tar);
        if (str.Length != 2)
        {
            return "获取距离失败";
        }

        float lat = 0;
        float lng = 0;
        // A failed parse leaves the value at 0, so a malformed coordinate falls into the (0,0)
        // check below.
        float.TryParse(str[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lat);
        float.TryParse(str[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lng);

        // (0,0) is treated as having no position, both for the target here and for the cached
        // reading below.
        if (lat == 0 && lng == 0)
        {
            return "获取距离失败";
        }

        if ( I.location.latitude == 0 &&  I.location.longitude == 0)
        {
            return "获取距离失败";
        }

        var local = new LocationService.Location(lat, lng);


        return "距离"+ I.location.DistanceToString(local);
    }

    public static string GetDistanceString(float lat1, float lng1, float lat2, float lng2)
    {
        Location tar1 = new Location(lat1, lng1);
        Location tar2 = new Location(lat2, lng2);
        return tar1.DistanceToString(tar2);
    }

    /// <summary>
    /// Takes one reading. It quits without starting the service if the user has location turned
    /// off. It polls the initializing state once per second, for up to 20 seconds. It stops the
    /// service on every exit after starting it.
    /// </summary>
    IEnumerator IStart(System.Action<float, float> callback)
    {
        Debug.Log("Location: start location");
        if (!Input.location.isEnabledByUser)
        {
            Debug.Log("Location: not enable location service");
            yield break;
        }

        // Start service before querying location
        Input.location.Start();

        // Esperar a inicializar
        int maxWait = 20;
        while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
        {
            yield return new WaitForSeconds(1);
            maxWait--;
        }

        // Tiempo agotado
        if (maxWait < 1 && Input.location.status == LocationServiceStatus.Initializing)
        {
            Debug.Log("Location: Timed out");
            Input.location.Stop();
            yield break;
        }

        // Conexion fallida
        if (Input.location.status == LocationServiceStatus.Failed)
        {
            Debug.Log("Location: Unable to determine device location");
            Input.location.Stop();
            yield break;
        }
        else
        {

            // Reached only when the status is neither still initializing nor Failed.
            callback(Input.location.lastData.latitude, Input.location.lastData.longitude);

            Debug.Log("Location: " + Input.location.lastData.latitude + " " +
                Input.location.lastData.longitude + " " +
                Input.location.lastData.altitude + " " +
                Input.location.lastData.horizontalAccuracy + " " +
                Input.location.lastData.timestamp);

        }

        Input.location.Stop();
    }

}
