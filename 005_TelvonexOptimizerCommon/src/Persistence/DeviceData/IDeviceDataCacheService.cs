/*
 * A cache holding one T value per device, keyed by FQID, with explicit initialization and
 * flushing. One TryGetData overload also takes a maximum age.
 */
using System;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData
{
	public interface IDeviceDataCacheService<T>
	{
		string Name { get; }

		void SetData(FQID device, T data);

		Task SetAndFlushDataAsync(FQID device, T data);

		Task FlushAsync();

		Task InitAsync();

		bool TryGetData(FQID device, out IDeviceData<T> data);

		bool TryGetData(FQID device, TimeSpan maxAge, out IDeviceData<T> data);
	}
}
