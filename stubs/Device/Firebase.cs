// Plain stand-in for Firebase.Iid (the push sign-in service): no token is issued here.
namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => null;

        public void DeleteInstanceId() { }

        public string GetToken(string authorizedEntity, string scope) => null;
    }
}
