var builder = WebApplication.CreateBuilder(args);

// Agregar soporte para Razor Pages
builder.Services.AddRazorPages();

// Configurar autenticación de usuarios con cookies
builder.Services.AddAuthentication("Cookies")
    .AddCookie(options => 
    {
        options.LoginPath = "/Login";
        options.AccessDeniedPath = "/AccessDenied";
        options.ExpireTimeSpan = TimeSpan.FromHours(8);
        options.SlidingExpiration = true;
    });

var app = builder.Build();

// Configurar pipeline de modo estandar
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error");
    app.UseHsts();
}

app.UseHttpsRedirection();
app.UseStaticFiles(new StaticFileOptions
{
    OnPrepareResponse = ctx =>
    {
        // Los adjuntos subidos se descargan, sin mostrarse en el sitio, ejecutar scripts ni detectar el tipo por contenido
        if (ctx.Context.Request.Path.StartsWithSegments("/uploads"))
        {
            ctx.Context.Response.Headers["Content-Disposition"] = "attachment";
            ctx.Context.Response.Headers["X-Content-Type-Options"] = "nosniff";
            ctx.Context.Response.Headers["Content-Security-Policy"] = "script-src 'none'";
        }
    }
});

app.UseRouting();

// Activar autenticación y autorización
app.UseAuthentication();
app.UseAuthorization();

app.MapRazorPages();

app.Run();
