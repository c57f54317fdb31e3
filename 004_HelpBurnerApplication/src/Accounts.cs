/*
 * Keeps the saved accounts as one XML document, loaded once when the class is first used, and maps
 * Account objects to and from Account elements in it. Lookups find an element by its ID attribute.
 * AddUpdateAccount and DeleteAccount change the document in memory and then write all of it back
 * through Storage. Every method that touches the document does nothing, or returns null, when no
 * document was loaded.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using HelpBurnerApplication.ViewModel;

namespace HelpBurnerApplication
{
    public static class Accounts
    {
        public static string sAccountsFilename = "accounts.xml";
        /// <summary>
        /// Shared by every method here and only written back by SaveAccounts, so in-memory edits
        /// are lost unless a save follows them.
        /// </summary>
        static XDocument accounts = Storage.LoadAccounts();

        public static void SaveAccounts()
        {
            if (accounts == null)
                return;

            Storage.SaveAccounts(accounts);
        }

        /// <summary>
        /// Only saves; call it after changing the document in place so the change is written out.
        /// </summary>
        public static void AccountsChanged()
        {
            SaveAccounts();
        }

        //Returns the next ID in the accounts.xml file
        public static string GetAccountID()
        {
            // Null means either no document or no Account elements, so numbering starts at 1.
            List<XElement> lstxaccounts = GetAllAccounts();

            if (lstxaccounts == null)
                return "1";

            int ID = 1;
            // Takes the lowest unused number, not one past the highest: with IDs 1, 2 and 4 this
            // returns 3. Each probe scans the whole document.
            while (AccountAlreadyExists(ID.ToString()) != null)
                ID++;

            return ID.ToString();
        }

        public static XElement CreateXMLForAccount(Account account)
        {
            if (account == null)
                return null;

            // The password is kept as Base64 of its UTF-16 bytes, which CreateAccountFromXML
            // reverses; this is an encoding only.
            byte[] bytearr = Encoding.Unicode.GetBytes(account.Password);
            XElement xaccount = new XElement("Account",
                                            new XAttribute("ID", account.ID),
                                            new XAttribute("Name", account.Description),
                                            new XAttribute("Type", account.AType),
                                            new XAttribute("Url", account.Url),
                                            new XAttribute("UserName", account.UserName),
                                            new XAttribute("Password", Convert.ToBase64String(bytearr)),
                                            new XAttribute("LastCategory", account.LastCategory));

            return xaccount;
        }

        /// <summary>
        /// Returns null when no document is loaded, even though the element itself is all that gets
        /// read.
        /// </summary>
        public static Account CreateAccountFromXML(XElement xaccount)
        {
            if (accounts == null || xaccount == null)
                return null;

            Account account = new Account();
            if (xaccount.Attribute("ID") != null)
                account.ID = xaccount.Attribute("ID").Value;

            // A missing attribute throws here and the empty catch keeps whatever was already set,
            // so fields after the missing one keep their defaults.
            try
            {
                account.Description = xaccount.Attribute("Name").Value;
                account.Url = xaccount.Attribute("Url").Value;
                account.UserName = xaccount.Attribute("UserName").Value;
                account.LastCategory = xaccount.Attribute("LastCategory").Value;

                account.Password = xaccount.Attribute("Password").Value;
                byte[] bytearr = Convert.FromBase64String(account.Password);
                // If the Base64 decode throws, Password keeps the raw stored text from the line
                // before.
                account.Password = Encoding.Unicode.GetString(bytearr, 0, bytearr.Length);

                int accountType;
                // A non-numeric Type leaves accountType at 0, so AType becomes (AccountType)0.
                int.TryParse(xaccount.Attribute("Type").Value, out accountType);
                account.AType = (AccountType)accountType;
            }
            catch
            {
            }

            return account;
        }

        public static void AddUpdateAccount(Account account)
        {
            if (accounts == null || account == null)
                return;

            // Looks up the existing element before building the new one, so the new element can
            // take its place.
            XElement xaccount = GetAccount(account.ID);
            XElement xNewaccount = Accounts.CreateXMLForAccount(account);
            if (xNewaccount != null)
            {
                if (xaccount != null)
                    xaccount.AddBeforeSelf(xNewaccount);
                else
                { 
                    // New accounts go under the first Accounts element; if there is none the
                    // account is silently not added, but the save still runs.
                    IEnumerable<XElement> xaccounts = accounts.Descendants("Accounts").Select(parent => parent);
                    if (xaccounts != null && xaccounts.Any())
                        xaccounts.First().Add(xNewaccount);
                }
            }

            if (xaccount != null)
                xaccount.Remove();

            // Every add or update writes the whole file.
            Accounts.SaveAccounts();
        }

        public static void DeleteAccount(Account account)
        {
            if (accounts == null || account == null)
                return;

            XElement xaccount = Accounts.GetAccount(account.ID);
            if (xaccount != null)
            {
                xaccount.Remove();
                // Saves only when something was actually removed.
                SaveAccounts();
            }
        }

        public static List<XElement> GetAllAccounts()
        {
            if (accounts == null)
                return null;

            IEnumerable<XElement> xaccounts = accounts.Descendants("Account").Select(a => a);
            // Returns null rather than an empty list, so callers must check for null.
            if (xaccounts.Count() <= 0)
                return null;

            return xaccounts.ToList();
        }

        public static XElement GetAccount(string id)
        {
            if (accounts == null || String.IsNullOrEmpty(id))
                return null;

            // IDs compare as exact strings, so "01" does not match "1"; elements without an ID
            // attribute are skipped.
            IEnumerable<XElement> xaccounts = accounts.Descendants("Account").Where(a => a.Attribute("ID") != null && a.Attribute("ID").Value == id);
            if (xaccounts.Count() <= 0)
                return null;

            // With duplicate IDs, the first in document order wins.
            return xaccounts.First();
        }

        //Yeah, its kinda redundant, but its easier on the brain this way
        public static XElement AccountAlreadyExists(string id)
        {
            // Non-null means the ID is taken.
            return GetAccount(id);
        }
    }
}
