/*
 * One entry of a menu listing as the service queries read it: a service or a button, whether it is
 * active, and the id of its image, before ServiceDefinitionsToServicesList turns it into a ServiceInfo.
 */
namespace Garvifen.Terminal.Modules.SealedData
{
    internal class ServiceDefinition
    {
        public int Id { get; set; }
        public bool IsButton { get; set; }
        public bool IsActive { get; set; }
        public int? ImageId { get; set; }
    }
}
