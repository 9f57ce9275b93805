/*
 * Describes a device model by a name and two vendor and product identifiers, one for the running
 * application and one for its bootloader. The factory methods fill in the shared vendor id. The
 * MCUboot form takes separate product ids. The legacy form uses a common generic bootloader
 * product id and, when both product number and type are known, an extended application identifier.
 */
namespace LibEvremex.Model
{
    public struct DeviceSpec
    {
        private const int EvremexVendorId = 0x30B7;
        private const int EvremexGenericProductId = 0x0001;

        public string Name { get; }

        public Identifier Application { get; }

        public Identifier Bootloader { get; }

        public DeviceSpec(string name, Identifier application, Identifier bootloader)
        {
            Name = name;
            Application = application;
            Bootloader = bootloader;
        }

        public static DeviceSpec EvremexMcuBoot(string name, int applicationProductId, int bootloaderProductId)
        {
            return new DeviceSpec(
                    name,
                    new Identifier(EvremexVendorId, applicationProductId),
                    new Identifier(EvremexVendorId, bootloaderProductId)
            );
        }

        public static DeviceSpec EvremexLegacy(string name, int productId, int? productNumber, int? productType)
        {
            // An ExtendedIdentifier needs both optional numbers; if either is null, the plain
            // Identifier is used and the other value is dropped.
            var application = productNumber is not null && productType is not null
                ? new ExtendedIdentifier(EvremexVendorId, productId, productNumber.Value, productType.Value)
                : new Identifier(EvremexVendorId, productId);

            // Every legacy spec gets the same bootloader identifier, so legacy bootloaders cannot
            // be told apart by product id.
            return new DeviceSpec(
                name,
                application,
                new Identifier(EvremexVendorId, EvremexGenericProductId)
            );
        }

        /// <summary>
        /// A class inside a struct, so copies of a DeviceSpec refer to the same identifier objects;
        /// its fields are readonly.
        /// </summary>
        public class Identifier
        {
            public readonly int ProductId;
            public readonly int VendorId;

            public Identifier(int vendorId, int productId)
            {
                VendorId = vendorId;
                ProductId = productId;
            }
        }

        /// <summary>
        /// Callers can test for this subtype to read the extra product number and type.
        /// </summary>
        public class ExtendedIdentifier : Identifier
        {
            public readonly int ProductNumber;
            public readonly int ProductType;

            public ExtendedIdentifier(int vendorId, int productId, int productNumber, int productType) : base(
                    vendorId,
                    productId
            )
            {
                ProductNumber = productNumber;
                ProductType = productType;
            }
        }
    }
}
