/*
 * Two plain data holders: one pairs a host Uri with a changeable flag and keeps that flag's
 * starting value, the other holds a host with two strings.
 */
using System;

namespace LanmeRix.Common.SharePoint.Client.Forms.Auth {
    public class AuthType {
        public Uri Host;
        public bool IsFBA;
        public readonly bool WasFBA;

        private AuthType() { }

        public AuthType( Uri HostName, bool IsFBAAuth) {
            this.Host = HostName;
            this.IsFBA = IsFBAAuth;
            // WasFBA is read-only and keeps the constructor value, so comparing it with IsFBA
            // later shows whether the flag has been changed.
            this.WasFBA = IsFBAAuth;
        }
    }

    public class AuthTypeHostChanged {
        public Uri Host { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
