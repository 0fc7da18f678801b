/*
 * Describes one service parameter as a tree node, whose value is held as a string or a nullable
 * number and whose complex entries hold child parameters.
 */
using System.Collections.Generic;

namespace Interfaces.ClientService.Data
{
    public interface IServiceParameter
    {
        int ParameterId { get; }

        int Type { get; }

        string Name { get; }

        string StringValue { get; }

        bool IsImage { get; }

        decimal? NumberValue { get; }

        bool IsComplex { get; }

        List<IServiceParameter> InnerParameters { get; }
    }
}
