// Stands in for the server's Security area (notes/server.md §1.4, §2.2, §4): client registration
// and activation, sessions, employee log-in and passwords, rights, device info, badge scans.
// Licences: none are ever granted (GetDoliItems answers an empty list, no image-capture seat is
// free), so the app's licence checks stay in force.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel;
using MineVik.DataModel.AppRights;
using MineVik.DataModel.Core;
using MineVik.DataModel.Licensing;

namespace OceanServer
{
    public static class Security
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/Security/GetNewClientID", (HttpContext c, Store store) =>
                Wire.Json(Guid.Parse(store.NewClient(Wire.Query(c, "clientName")).ClientID)));

            // A known ClientID may begin a session before it is activated (the app saves a new
            // server on this answer and activates it next); the session keeps its token and its
            // authentication when begun again.
            app.MapGet("/Security/BeginSession", (HttpContext c, Store store) =>
            {
                if (string.IsNullOrEmpty(c.Request.Headers["DOMO-ClientID"]))
                    return Wire.Text(nameof(enumBeginSessionResult.ClientNotSpecified));
                Client client = store.Client(c);
                if (client == null)
                    return Wire.Text(nameof(enumBeginSessionResult.ClientNotKnown));
                if (client.Token.Length == 0)
                    client.Token = Guid.NewGuid().ToString("N");
                return Wire.Text(nameof(enumBeginSessionResult.ReadyToAuthenticate));
            });

            // The request is the ClientID encrypted under the code the user typed: it reads back
            // only when that is the code issued for this ClientID.
            app.MapGet("/Security/ActivateClient", (HttpContext c, Store store) =>
            {
                string request = Wire.Query(c, "activationRequest");
                if (string.IsNullOrEmpty(request))
                    return Wire.Text(nameof(enumClientActivationResult.ActivationRequestMissing));
                Client client = store.Client(c);
                if (client == null || Store.NormalizeID(SessionCrypto.Decrypt(client, request)) != client.ClientID)
                {
                    Console.WriteLine("Activation refused");
                    return Wire.Text(nameof(enumClientActivationResult.ActivationFailed));
                }
                client.Activated = true;
                return Wire.Text(nameof(enumClientActivationResult.ActivationSucceeded));
            });

            app.MapGet("/Security/DeactivateClient", (HttpContext c, Store store) =>
            {
                string request = Wire.Query(c, "deactivationRequest");
                if (string.IsNullOrEmpty(request))
                    return Wire.Xml(enumClientDeactivationResult.DeactivationRequestMissing);
                Client client = store.Client(c);
                if (client == null || Store.NormalizeID(SessionCrypto.Decrypt(client, request)) != client.ClientID)
                    return Wire.Xml(enumClientDeactivationResult.DeactivationFailed);
                client.Activated = false;
                client.Employee = null;
                return Wire.Xml(enumClientDeactivationResult.ClientDeactivatedAndFlagsReset);
            });

            app.MapGet("/Security/AuthenticateUser2", (HttpContext c, Store store) =>
            {
                AuthenticationResult2 result = Authenticate(c, store);
                return Wire.Elements(new AuthenticationResult(result.IsAuthenticated, result.AuthenticationError) { AuthenticatedEmpID = result.AuthenticatedEmpID });
            });

            app.MapGet("/Security/AuthenticateUser3", (HttpContext c, Store store) => Wire.Elements(Authenticate(c, store)));

            app.MapGet("/Security/GetDoliItems", () => Wire.Xml(new List<DoliItem>()));

            app.MapGet("/Security/GetAuthenticatedRights", (HttpContext c, Store store) =>
            {
                JsonObject employee = store.Client(c)?.Employee;
                IEnumerable<int> rights = employee == null ? Enumerable.Empty<int>()
                    : employee["Rights"].AsArray().Select(r => (int)Enum.Parse<AvailableRightsEnumerations.AvailableRights>((string)r));
                return Wire.Text("[" + string.Join(",", rights) + "]");
            });

            app.MapGet("/Security/ChangeEmployeePassword", (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                if (client == null || !client.Activated)
                    return Wire.Xml(Refusal(client == null ? enumAuthenticationError.ClientNotKnown : enumAuthenticationError.ClientNotActivated));
                Func<string, string> decrypt = name => SessionCrypto.Decrypt(client, Wire.Query(c, name));
                return Wire.Xml(ChangePassword(store, decrypt("userNameEnc"), decrypt("oldPasswordEnc"), decrypt("newPasswordEnc")));
            });

            app.MapGet("/Security/ChangeEmployeePasswordUnprotected", (HttpContext c, Store store) =>
            {
                Client client = store.Client(Wire.Query(c, "clientId"));
                if (client == null || !client.Activated)
                    return Wire.Json(Refusal(client == null ? enumAuthenticationError.ClientNotKnown : enumAuthenticationError.ClientNotActivated));
                return Wire.Json(ChangePassword(store, Wire.Query(c, "userName"), Wire.Query(c, "oldPassword"), Wire.Query(c, "newPassword")));
            });

            // Body: the CmdParams platform and clientVersion as <ArrayOfCmdParam>.
            app.MapPost("/Security/UpdateDeviceInfo", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                if (client == null)
                    return Wire.Xml(false);
                Dictionary<string, string> values = XDocument.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync())
                    .Descendants("CmdParam").ToDictionary(p => (string)p.Element("Name"), p => (string)p.Element("Value"));
                client.Platform = values.GetValueOrDefault("platform");
                client.ClientVersion = values.GetValueOrDefault("clientVersion");
                return Wire.Xml(true);
            });

            // A patient's badge scanned by staff names the patient's ID, as text or (as the
            // sign-in QR code) Base64 of its bytes; a known patient's scan is recorded.
            app.MapGet("/Security/SendBadgeScanData", (HttpContext c, Store store) =>
            {
                string data = Wire.Query(c, "data") ?? string.Empty;
                byte[] bytes = new byte[16];
                string id = Store.NormalizeID(data) ?? (Convert.TryFromBase64String(data, bytes, out int length) && length == 16 ? new Guid(bytes).ToString() : null);
                JsonObject patient = Images.Patient(store, id);
                if (patient != null)
                    lock (store.Sync)
                        store.Rows("BadgeScans").Add(new JsonObject { ["PatientID"] = (string)patient["PersonID"], ["EmployeeID"] = (string)store.Client(c)?.Employee?["PersonID"], ["Scanned"] = DateTime.Now.ToString("s") });
                return Wire.Xml(patient != null);
            });

            // Image-capture seats are concurrent licences that come with the practice's imaging
            // licence. No licence is granted here (GetDoliItems), so the practice has no seat to
            // hand out: the answer is a session that never started (no ID, no expiry), which the app
            // reads as "no licences available", and a release finds no such session.
            app.MapGet("/Security/GetDICaptureSession", () => Wire.Json(new Session()));
            app.MapGet("/Security/ReleaseDICaptureSession", () => Wire.Json(false));
        }

        /// <summary>
        /// Checks the encrypted user name and password against the employees; a password past its
        /// lifetime is refused as expired. Success authenticates the client's session.
        /// </summary>
        static AuthenticationResult2 Authenticate(HttpContext c, Store store)
        {
            AuthenticationResult2 result = new AuthenticationResult2();
            Client client = store.Client(c);
            if (client == null || !client.Activated)
            {
                result.AuthenticationError = client == null ? enumAuthenticationError.ClientNotKnown : enumAuthenticationError.ClientNotActivated;
                return result;
            }
            client.Employee = null;
            string userName = SessionCrypto.Decrypt(client, Wire.Query(c, "userNameEnc"));
            string password = SessionCrypto.Decrypt(client, Wire.Query(c, "passwordEnc"));
            JsonObject employee = store.Employee(userName);
            if (string.IsNullOrEmpty(userName))
                result.AuthenticationError = enumAuthenticationError.UserNameMissing;
            else if (employee == null || (string)employee["Password"] != password)
                result.AuthenticationError = enumAuthenticationError.InvalidUserNameOrPassword;
            else
            {
                result.PasswordExpirationDate = store.PasswordExpires(employee);
                if (result.PasswordExpirationDate <= DateTime.Now)
                    result.AuthenticationError = enumAuthenticationError.PasswordExpired;
                else
                {
                    client.Employee = employee;
                    result.IsAuthenticated = true;
                    result.AuthenticatedEmpID = (string)employee["PersonID"];
                }
            }
            return result;
        }

        static Result ChangePassword(Store store, string userName, string oldPassword, string newPassword)
        {
            JsonObject employee = store.Employee(userName);
            if (employee == null || (string)employee["Password"] != oldPassword)
                return Refusal(enumAuthenticationError.InvalidUserNameOrPassword);
            int minLength = (int)store.Server["MinPasswordLength"];
            if (string.IsNullOrEmpty(newPassword) || newPassword.Length < minLength)
                return new Result { Code = "enumPasswordPolicy", Message = "The new password must have at least " + minLength + " characters." };
            lock (store.Sync)
            {
                employee["Password"] = newPassword;
                employee["PasswordChanged"] = DateTime.Now.ToString("s");
            }
            return new Result { Success = true };
        }

        /// <summary>The refusal the app reads: Code "enumAuthenticationError", Message the number.</summary>
        static Result Refusal(enumAuthenticationError error)
        {
            return new Result { Code = "enumAuthenticationError", Message = ((int)error).ToString() };
        }
    }
}
