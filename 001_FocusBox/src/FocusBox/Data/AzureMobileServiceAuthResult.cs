/*
 * Pairs a MobileServiceUser with an optional Exception, both fixed by the constructor and
 * read-only afterwards; AuthException stays null when only the user is passed.
 */
using Microsoft.WindowsAzure.MobileServices;
using System;

namespace FocusBox.Data
{
    public class AzureMobileServiceAuthResult
    {
        public AzureMobileServiceAuthResult(MobileServiceUser mobileServiceUser, Exception authException = null)
        {
            this.AuthException = authException;
            this.MobileServiceUser = mobileServiceUser;
        }

        public Exception AuthException { get; private set; }
        
        public MobileServiceUser MobileServiceUser { get; private set; }
    }
}
