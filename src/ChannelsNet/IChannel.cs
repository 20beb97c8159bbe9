/*
 * Generic channel contract holding typed connection info, with connect and disconnect.
 */
namespace ChannelsNet
{
	public interface IChannel<TConnectionInfo>
	{
		TConnectionInfo ConnectionInfo { get; set; }
		void Connect();
		void Disconnect();
	}
}
