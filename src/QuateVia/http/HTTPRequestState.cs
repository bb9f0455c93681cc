/*
 * Steps of an HTTPRequest: waiting for headers, reading the body, done.
 */
namespace QuateVia.http
{
    public enum HTTPRequestState
    {
        Waiting,
        Reading,
        Done
    }
}
