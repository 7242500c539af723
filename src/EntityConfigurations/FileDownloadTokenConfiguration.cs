/*
 * Configures the download token table: an Id key and UTC conversion for its expiry and audit
 * dates. The class is internal, so it is applied from inside this assembly, as
 * ModelBuilderExtensions does.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

class FileDownloadTokenConfiguration : IEntityTypeConfiguration<FileDownloadToken>
{
    public void Configure(EntityTypeBuilder<FileDownloadToken> builder)
    {
        builder.HasKey(e => e.Id);
        // The token service and the cleanup job compare ExpiresAt with DateTime.UtcNow.
        builder.Property(e => e.ExpiresAt).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.CreatedDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.UpdatedDate).HasConversion(new UtcDateTimeConverter());
    }
}
