/*
 * Contract for sign-in and sign-out. It covers signing in by login, signing in and then
 * navigating, and fetching a SignInResult. It also covers logging out while closing a given view
 * model, and clearing state.
 */
using Application.Models;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Presentation.Core.Services
{
    public interface ILoginManagerService
    {
        Task<bool> PerformSignin(string login);
        Task SigninAndProcessNavigation();
        Task<SignInResult> GetSignInResult();
        Task LogOut(IMvxViewModel viewModelToClose);
        Task LogOutBeforeSleep(IMvxViewModel viewModelToClose);
        void Clear();
    }
}
