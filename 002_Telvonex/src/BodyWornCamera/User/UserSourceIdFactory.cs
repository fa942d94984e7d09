using System;

namespace Telvonex.BodyWornCamera.User
{
    /// <summary>
    /// Makes the source ids of body-worn users and cameras. A source's VMS hardware is added with
    /// the source id as its address, so the host of a hardware address is the source id again.
    /// </summary>
    public class UserSourceIdFactory : IUserSourceIdFactory
    {
        public SourceId CreateNew(string userId, int port = 0)
        {
            return new SourceId(userId, port);
        }

        /// <summary>
        /// The source whose id is the text (a hardware's host name).
        /// </summary>
        public SourceId Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("A source id must not be empty.", nameof(text));
            }

            return CreateNew(text.Trim());
        }

        /// <summary>
        /// The source of a hardware address such as http://user1/.
        /// </summary>
        public SourceId ParseFromUrl(string text)
        {
            return Parse(new Uri(text).Host);
        }
    }
}
