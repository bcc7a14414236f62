using Enterprise.ServiceModel;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Rg;
using System.Reflection;
namespace Syvolio.Privelix.RestClients
{
	class RgControllerClient : ControllerClientBase<IRgController>,
		Syvolio.Privelix.Client.Interfaces.IRgController
	{
		int Syvolio.Privelix.Client.Interfaces.IRgController.CountToScan(string sid)
		{
			return
				base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
					new UrlParameter("sid", sid));
		}

		ReplayGain Syvolio.Privelix.Client.Interfaces.IRgController.Get(Guid token, long id)
		{
			MethodBase method = System.Reflection.MethodInfo.GetCurrentMethod();
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return base.Get<ReplayGain>(method,
									new UrlParameter("token", token),
									new UrlParameter("id", id));
				}
				catch (Exception error) when (attempt < 2 && IsInterruptedRead(error))
				{
					Thread.Sleep(250 * (attempt + 1));
				}
			}
		}

		private static bool IsInterruptedRead(Exception error)
		{
			if (error is WebException webException && webException.Response != null)
			{
				return false;
			}
#if NET
			if (error is HttpRequestException httpException && httpException.StatusCode.HasValue)
			{
				return false;
			}
#endif
			if (error is HttpRequestException || error is IOException)
			{
				return true;
			}
			if (error is WebException transportException)
			{
				return transportException.Status == WebExceptionStatus.Timeout ||
				       transportException.Status == WebExceptionStatus.ConnectFailure ||
				       transportException.Status == WebExceptionStatus.ConnectionClosed ||
				       transportException.Status == WebExceptionStatus.ReceiveFailure ||
				       transportException.Status == WebExceptionStatus.SendFailure ||
				       transportException.Status == WebExceptionStatus.KeepAliveFailure ||
				       (error.InnerException != null && IsInterruptedRead(error.InnerException));
			}
			return error.InnerException != null && IsInterruptedRead(error.InnerException);
		}

		RgScan[] Syvolio.Privelix.Client.Interfaces.IRgController.GetNextToScan(string sid)
		{
			return
				base.Get<RgScan[]>(System.Reflection.MethodInfo.GetCurrentMethod(),
					new UrlParameter("sid", sid));
		}

		void Syvolio.Privelix.Client.Interfaces.IRgController.Save(RgInfoSaveRequest r)
		{
			base.Post(System.Reflection.MethodInfo.GetCurrentMethod(), r);
		}

		int Syvolio.Privelix.Client.Interfaces.IRgController.AlbumsToScan(string sid)
		{
			return
				base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
					new UrlParameter("sid", sid));
		}
		int[] Syvolio.Privelix.Client.Interfaces.IRgController.GetAlbumsNextToScan(string sid)
		{
			return
				 base.Get<int[]>(System.Reflection.MethodInfo.GetCurrentMethod(),
		new UrlParameter("sid", sid));
		}

		RgScan[] Syvolio.Privelix.Client.Interfaces.IRgController.GetAlbumSongsToScan(int albumId, string sid)
		{
			return
				 base.Get<RgScan[]>(System.Reflection.MethodInfo.GetCurrentMethod(),
		new UrlParameter("albumId", albumId),
		new UrlParameter("sid", sid));
		}
		int Syvolio.Privelix.Client.Interfaces.IRgController.ClearFailedScans(string sid)
		{
			return
				 base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
		new UrlParameter("sid", sid));
		}
		int Syvolio.Privelix.Client.Interfaces.IRgController.GetReplayGainPctComplete(string sid)
		{
			return
				 base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
		new UrlParameter("sid", sid));
		}

	}
}
