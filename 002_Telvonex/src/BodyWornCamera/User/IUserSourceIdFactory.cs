/*
 * Makes source ids from a user id and a port, which defaults to 0, or parses them from text or
 * from a URL.
 */
namespace Telvonex.BodyWornCamera.User
{
    public interface IUserSourceIdFactory
    {
        SourceId CreateNew(string userId, int port = 0);

        SourceId Parse(string text);

        SourceId ParseFromUrl(string text);
    }
}
