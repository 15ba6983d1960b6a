/*
 * Page at /logout that never renders. It reads the "id" claim from the current authentication
 * state, signs the user out through AuthenticationService, and then navigates to that id's index.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

using System.Threading.Tasks;

using Client.Services;


namespace Client.Pages.Auth
{


    [Route("/logout")]
    public class Logout : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IAuthenticationService AuthenticationService { get; set; }

        [CascadingParameter]
        private Task<AuthenticationState> authenticationState { get; set; }


        protected override bool ShouldRender()
        {
            return false;
        }

        protected override async Task OnInitializedAsync()
        {
            var authState = await authenticationState;
            // Read from the state resolved before Logout runs; with no "id" claim, id is null and
            // navigation goes to "index/".
            var id = authState.User.FindFirst(x => x.Type == "id")?.Value;
            await AuthenticationService.Logout();

            NavigationManager.NavigateTo("index/" + id, false);
        }
    }
}
