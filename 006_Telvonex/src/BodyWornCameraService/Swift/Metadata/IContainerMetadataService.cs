/*
 * Creates data for the named file from a property collection and hands back a minimum stop time as
 * an out value.
 */
using Telvonex.BodyWornCamera.Recording;
using System;

namespace Telvonex.BodyWornCameraService.Swift.Metadata
{
    public interface IContainerMetadataService
    {
        void CreateData(string filename, PropertyCollection propertyCollection, out DateTime minStopTime);
    }
}
