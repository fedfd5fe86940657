// Stands in for the server library's account id (MagickaServerUtil).
using System;

namespace MagickaServerUtil
{
    public struct AccountId
    {
        public static readonly AccountId Invalid = new AccountId(Guid.Empty);

        public AccountId(Guid id)
        {
            this.Id = id;
        }

        public Guid Id { get; private set; }

        public static bool operator ==(AccountId a, AccountId b)
        {
            return a.Id == b.Id;
        }

        public static bool operator !=(AccountId a, AccountId b)
        {
            return a.Id != b.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is AccountId && ((AccountId)obj).Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return this.Id.ToString();
        }
    }
}
