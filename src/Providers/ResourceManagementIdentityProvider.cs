/*
 * Authenticates local accounts with ASP.NET Core Identity: the user is found by name, required to
 * belong to the requested tenant, and has the password checked with lockout counting before the
 * last-login time is saved and a UserInfo is loaded through IUserService. Sign-in by external code
 * throws NotImplementedException.
 */
using Microsoft.AspNetCore.Identity;
using Mitevex.ResourceManagement.Abstractions.Providers;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Providers
{
    public class ResourceManagementIdentityProvider : IExternalIdentityProvider
    {
        private readonly UserManager<User> _userManager;
        private readonly SignInManager<User> _signInManager;
        private readonly IUserService _userService;

        public ResourceManagementIdentityProvider(
            UserManager<User> userManager,
            SignInManager<User> signInManager,
            IUserService userService)
        {
            _userManager = userManager;
            _signInManager = signInManager;
            _userService = userService;
        }

        public async Task<UserInfo> AuthenticateByCredentials(string username, string password, Guid tenantId)
        {
            // 1. Найти пользователя
            User? user = await _userManager.FindByNameAsync(username);
            // An unknown user and a user from another tenant get the same message as a bad
            // password, so the caller cannot tell which check failed.
            if (user == null || user.TenantId != tenantId)
                throw new UnauthorizedAccessException("Не корректные логин или пароль");

            // 2. Проверить пароль с учетом неудачных попыток и блокировки
            SignInResult signInResult = await _signInManager.CheckPasswordSignInAsync(user, password, lockoutOnFailure: true);
            // With lockoutOnFailure set, each wrong password counts toward lockout, and a
            // locked-out or not-allowed result also ends here with the same exception.
            if (!signInResult.Succeeded)
                throw new UnauthorizedAccessException("Не корректные логин или пароль");

            // 3. Обновить время последнего входа
            user.LastLoginAt = DateTimeOffset.UtcNow;
            await _userManager.UpdateAsync(user);

            // A null from IUserService becomes InvalidOperationException rather than an
            // authorization failure.
            UserInfo? userInfo = await _userService.GetUserById(user.Id);

            return userInfo ?? throw new InvalidOperationException("По указанным данным пользователь не найден");
        }

        public Task<UserInfo> AuthenticateByExternalCode(string code, string redirectUri, Guid tenantId)
        {
            throw new NotImplementedException(" Сторонние провайдеры на данный момент не поддерживаются");
        }
    }
}
