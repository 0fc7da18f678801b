/*
 * One page parameter of a service as SERVICE_PARAMS holds it; a parameter with children is a group
 * whose StringValue names it.
 */
using System.Collections.Generic;
using Interfaces.ClientService.Data;

namespace Garvifen.Terminal.Modules
{
    internal class ServiceParameter : IServiceParameter
    {
        public ServiceParameter()
        {
            InnerParameters = new List<IServiceParameter>();
        }

        public int ParameterId { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public string StringValue { get; set; }
        public decimal? NumberValue { get; set; }

        /// <summary>
        /// Тип 3 - изображение, NumberValue - его multimedia_id
        /// </summary>
        public bool IsImage
        {
            get { return Type == 3; }
        }

        public bool IsComplex
        {
            get { return InnerParameters.Count > 0; }
        }

        public List<IServiceParameter> InnerParameters { get; private set; }
    }
}
