/*
 * One image slot entry from the tool's image list, holding its slot, version, hash and status
 * flags, filled by case-insensitive JSON binding.
 */
namespace LibEvremex.McuBoot.Model {
    public class ImageDataModel {
        public int Image { get; set; }

        public int Slot { get; set; }

        public string Version { get; set; }

        public string Hash { get; set; }

        public bool Bootable { get; set; }

        public bool Pending { get; set; }

        public bool Confirmed { get; set; }

        public bool Active { get; set; }

        public bool Permanent { get; set; }
    }
}
