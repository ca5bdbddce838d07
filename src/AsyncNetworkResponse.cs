/*
 * Result values for asynchronous network calls, one without a payload and one carrying a value of
 * type T.
 */
namespace Fennelia.Networking
{
    public struct AsyncNetworkResponse
    {
        public bool success;
        public NetworkError error;
        
        public AsyncNetworkResponse(bool success, NetworkError error = NetworkError.Unknown)
        {
            this.success = success;
            // A success left with the default Unknown error is stored as Succcess, so successful
            // results never report Unknown. An error passed in explicitly is kept even on success.
            this.error = error == NetworkError.Unknown && success ? NetworkError.Succcess : error;
        }
    }
    
    public struct AsyncNetworkResponse<T>
    {
        public bool success;
        public T value;
        public NetworkError error;
        
        public AsyncNetworkResponse(bool success, T value, NetworkError error = NetworkError.Unknown)
        {
            this.success = success;
            this.value = value;
            this.error = error == NetworkError.Unknown && success ? NetworkError.Succcess : error;
        }
    }
}
