/*
 * A user's identity, index, password and IsSpecial flag, all read-only.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    public interface IUserInfo
    {
        string UserId { get; }
        bool IsSpecial { get; }
        int Index { get; }       
        string Password { get; }
    }
}
