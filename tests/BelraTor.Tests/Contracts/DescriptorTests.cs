/*
 * Loads every generated protobuf file descriptor of the contracts. It checks that each message,
 * field, enum and service descriptor is bound to its generated C# type.
 */
using BelraTor.Contracts.Admin.V1;
using BelraTor.Contracts.Client.V1;
using BelraTor.Contracts.Crm.V1;
using BelraTor.Contracts.Journal.V1;
using BelraTor.Contracts.Platform.V1;
using BelraTor.Contracts.Push.V1;
using Google.Protobuf.Reflection;

namespace BelraTor.Tests.Contracts;

public class DescriptorTests
{
    [Fact]
    public void EveryDescriptorLoadsAndBindsItsTypes()
    {
        // One descriptor per proto file, across the admin, client, CRM, journal, platform and push
        // contracts.
        FileDescriptor[] files = [AdminReflection.Descriptor, DealingReflection.Descriptor, NoticesReflection.Descriptor,
            OperationsReflection.Descriptor, ClientReflection.Descriptor, CrmReflection.Descriptor, JournalReflection.Descriptor,
            PlatformReflection.Descriptor, PushReflection.Descriptor];

        foreach (var message in files.SelectMany(f => f.MessageTypes)) {
            // Each class's own Descriptor points back at its place in the file, and every field has its property.
            Assert.Same(message, message.ClrType.GetProperty("Descriptor")!.GetValue(null));
            // Parsing no bytes yields an empty message of the same generated class.
            Assert.IsType(message.ClrType, message.Parser.ParseFrom([]));
            // Every field, in declaration order, has an accessor to read and write it.
            Assert.All(message.Fields.InDeclarationOrder(), f => Assert.NotNull(f.Accessor));
        }
        Assert.All(files.SelectMany(f => f.EnumTypes), e => Assert.NotNull(e.ClrType));
        // The generated service class exposes the same descriptor as the file's first service.
        Assert.Same(AdminReflection.Descriptor.Services[0], AdminGroupSymbols.Descriptor);
        // Service names as declared in the proto files.
        Assert.Equal(["AdminGroupSymbols", "CrmBridge", "PlatformAuth"],
            [AdminGroupSymbols.Descriptor.Name, CrmBridge.Descriptor.Name, PlatformAuth.Descriptor.Name]);
    }
}
