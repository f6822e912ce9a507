// Stand-in for the Xamarin.Firebase.Common and Xamarin.Firebase.Iid packages (not served here):
// FirebaseApp set up once for the application context, and the instance id token this app
// install gets (made once and kept in the app's data folder, AndroidStub.Device.DataDir).
using System;
using System.IO;
using System.Security.Cryptography;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp
    {
        static FirebaseApp instance;
        readonly Context applicationContext;

        FirebaseApp(Context context) { applicationContext = context; }

        internal static bool IsInitialized => instance != null;

        /// <summary>Sets up the default app once; later calls return the same one.</summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            lock (typeof(FirebaseApp))
                return instance ??= new FirebaseApp(context);
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        const string FileName = "firebase.instanceid.token";
        static readonly FirebaseInstanceId instance = new FirebaseInstanceId();

        public static FirebaseInstanceId Instance =>
            FirebaseApp.IsInitialized ? instance : throw new InvalidOperationException("Default FirebaseApp is not initialized in this process.");

        /// <summary>The token of this app install: made on first use, then the same until the app's data is cleared.</summary>
        public string Token
        {
            get
            {
                lock (this)
                {
                    var path = Path.Combine(AndroidStub.Device.DataDir, FileName);
                    if (File.Exists(path))
                        return File.ReadAllText(path);
                    var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(114)).Replace('+', '-').Replace('/', '_');
                    Directory.CreateDirectory(AndroidStub.Device.DataDir);
                    File.WriteAllText(path, token);
                    return token;
                }
            }
        }
    }
}
