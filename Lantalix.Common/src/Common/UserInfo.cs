/*
 * Holds a display name and email, either given directly or looked up for the account running the
 * process. The parameterless constructor makes LoadCurrentUser try the domain, then the local
 * machine, through LoadFromContext, which fills both properties as a side effect.
 */
using System.DirectoryServices.AccountManagement;

namespace Lantalix.Common
{
    public class UserInfo
    {
        string _Name;
        public string Name
        {
            get { return _Name; }
            private set { _Name = value; }
        }

        string _Email;
        public string Email
        {
            get { return _Email; }
            private set { _Email = value; }
        }

        public UserInfo()
        {
            LoadCurrentUser();
        }

        public UserInfo(string name, string email = "")
        {
            // A null name becomes empty; email is stored as passed.
            Name = name ?? "";
            Email = email;
        }

        /// <summary>
        /// Tries the domain first, then the local machine, then the bare login name. Any exception
        /// in a lookup, such as no reachable domain, or a user the domain does not know, moves on
        /// to the next step.
        /// </summary>
        private void LoadCurrentUser()
        {
            bool userFound = false;
            try
            {
                // Only a found account counts; exceptions, such as an unreachable domain, leave
                // userFound false.
                userFound = LoadFromContext(ContextType.Domain);
            }
            catch
            {

            }

            if (!userFound)
            {
                    //it's a local account, so let's search the local SAM database
                    try
                    {
                    // Counts as found whenever it does not throw, because a missing account has
                    // already set Name to the login name.
                    LoadFromContext(ContextType.Machine);
                        userFound = true;
                    }
                    catch
                    {

                    }
            }

            if(!userFound)
            {
                // Either not logged with windows or search failed
                Name = System.Environment.UserName;
            }
        }

        /// <summary>
        /// Name is given name plus surname when both are set, otherwise DisplayName, then Name,
        /// then the login name; GivenName Ann and Surname Lee give Ann Lee. Lookup exceptions
        /// propagate to LoadCurrentUser.
        /// </summary>
        private bool LoadFromContext(ContextType ctype)
        {
            using PrincipalContext context = new PrincipalContext(ctype);
            using UserPrincipal user = UserPrincipal.FindByIdentity(context, System.Environment.UserName);
            if (user != null)
            {
                string givenName = user.GivenName;

                string lastName = user.Surname;
                if (!string.IsNullOrEmpty(lastName))
                {
                    if (!string.IsNullOrEmpty(givenName))
                    {
                        Name = givenName + " " + lastName;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(user.DisplayName))
                        {
                            Name = user.DisplayName;
                        }
                        else if (!string.IsNullOrEmpty(user.Name))
                        {
                            Name = user.Name;
                        }
                        else 
                        {
                            Name = System.Environment.UserName;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(user.DisplayName))
                    {
                        Name = user.DisplayName;
                    }
                    else if (!string.IsNullOrEmpty(user.Name))
                    {
                        Name = user.Name;
                    }
                    else 
                    {
                        Name = System.Environment.UserName;
                    }
                }

                Email = user.EmailAddress;
            }
            else
            {
                Name = System.Environment.UserName;
                Email = "";
            }
            return user != null;
        }

    }
}
