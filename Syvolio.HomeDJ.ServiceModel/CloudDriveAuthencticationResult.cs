/*
 * Plain mutable data holder for an authentication outcome: success flag, identifier, error message
 * and web flag.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel
{
    public class CloudDriveAuthencticationResult
    {
        public bool IsSuccess { get; set; }
        public String Id { get; set; }
        public String ErrorMessage { get; set; }
        public bool IsFromWeb { get; set; }
    }
}
