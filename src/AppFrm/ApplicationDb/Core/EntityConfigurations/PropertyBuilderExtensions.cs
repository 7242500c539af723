/*
 * Sets a property's column type by EF Core provider: Npgsql gets json, SqlServer gets xml, and any
 * other value throws InvalidOperationException before the builder is changed.
 */
namespace AppFrm.ApplicationDb.Core.EntityConfigurations;

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using AppFrm.Core.EntityFramework;

public static class PropertyBuilderExtensions
{
    public static PropertyBuilder<TProperty> HasJsonXmlColumnType<TProperty>(this PropertyBuilder<TProperty> propertyBuilder,
        EfCoreProvider efCoreProvider)
    {
        var dbMappingTypeName = efCoreProvider switch
        {
            EfCoreProvider.Npgsql => "json",
            EfCoreProvider.SqlServer => "xml",
            _ => throw new InvalidOperationException($"Unknown EfCoreProvider: {efCoreProvider}")
        };

        propertyBuilder.HasColumnType(dbMappingTypeName);
        // The same builder is returned so configuration calls can chain.
        return propertyBuilder;
    }
}
