using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Authorization.Domain.Users;

namespace SeldeLia.DevKit.Authorization.Infrastructure;

/// <summary>
/// Queries do not track by default: one context lives as long as a Blazor circuit, so every read
/// goes to the database and updates use ExecuteUpdate.
/// </summary>
public class AuthorizationDbContext(DbContextOptions<AuthorizationDbContext> options) : DbContext(options)
{
    public DbSet<User> Users => Set<User>();

    public DbSet<Otp> Otps => Set<Otp>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<User>().HasIndex(u => u.Email).IsUnique();
    }
}
