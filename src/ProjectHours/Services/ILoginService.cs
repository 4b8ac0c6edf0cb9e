/*
 * Service contracts: one for logging in and checking a two-factor code or credential, and one for
 * stopping a Timer.
 */
using System;
using System.Threading.Tasks;

namespace ProjectHours.Services
{
    public interface ILoginService
    {
        Task<bool> VerifyTwoFactorCode(string code);
        bool VerifyTwoFactorCredential(string credential);
        Tuple<bool, string> Login2();
    }

    public interface ITimerService
    {
        bool StopTimer(Timer timer);
    }
}
