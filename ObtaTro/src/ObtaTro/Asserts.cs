/*
 * Argument checks that log the exception through Logger before throwing it: ArgumentNullException
 * for a null object, ArgumentException for a false condition.
 */
using System;

namespace ObtaTro
{
    internal class Asserts{
        public static void notNull(object obj){
            if (obj == null){
                // This one-string constructor takes a parameter name, so the text becomes
                // ParamName rather than the message.
                ArgumentNullException argumentNullException = new ArgumentNullException("value cannot be null");
                Logger.log(argumentNullException);
                throw argumentNullException;
            }
        }
        
        public static void assertTrue(bool b){
            if (!b){
                ArgumentException argumentException = new ArgumentException("assertion failed");
                Logger.log(argumentException);
                throw argumentException;
            }
        }
    }
}
