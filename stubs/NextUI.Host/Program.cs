// Stand-in for the host app: a Blazor Web App that loads the Notes module.
using NextUI.Host.Components;
using NextUI.Modules.Notes;

var builder = WebApplication.CreateBuilder(args);
// Serves blazor.web.js from the build output outside Development too.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddNextUI();
builder.Services.AddNextUINotesModule();
await NotesLocaleExtensions.PreloadNotesLocalesAsync("en");

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies([.. app.Services.GetRequiredService<NextUIRouteAssemblies>()]);
app.Run();
