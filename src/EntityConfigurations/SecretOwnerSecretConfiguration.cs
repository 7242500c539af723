/*
 * Maps secret rows to the Secrets table in the SecretOwner schema, keyed by SqlUserName. Because
 * of ValueGeneratedNever, callers must set that key themselves.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public class SecretOwnerSecretConfiguration : IEntityTypeConfiguration<SecretOwnerSecret>
{
    public void Configure(EntityTypeBuilder<SecretOwnerSecret> builder)
    {
        builder.ToTable("Secrets", "SecretOwner");

        builder.HasKey(e => e.SqlUserName);
        builder.Property(e => e.SqlUserName).ValueGeneratedNever();
    }
}
