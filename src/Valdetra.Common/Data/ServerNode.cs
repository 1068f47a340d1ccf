// A computer that holds a seat of a server licence, stored as Json in the licence's user data.
namespace Valdetra.Common.Data
{
    using System;

    public class ServerNode
    {
        public DateTime RegisterDate { get; set; }

        public DateTime ExpiryDate { get; set; }

        public ServerNodeStatus Status { get; set; }
    }
}
