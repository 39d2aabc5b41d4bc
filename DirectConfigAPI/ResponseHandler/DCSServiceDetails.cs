/*
 * Produces the server status from fixed values: version "1.1.1", lifecycle "Released", and
 * "Started" (the name of Status.Started). These values do not depend on runtime state.
 */
using System;
using System.Web;
using DirectConfigAPI.Controllers.Server;
using DirectConfigAPI.ResponseHandler.Utilities;

namespace DirectConfigAPI.ResponseHandler
{
    public class DCSServiceDetails: GetServerStatusController
    {
        public ServerStatus GetDCSServiceStatusWithDetails()
        {
            return new ServerStatus() { serverSwVersion = "1.1.1", serverSwLifecycle = "Released", serverStatus = Enum.GetName(typeof(Status), Status.Started) };
        }
    }
}
