/*
 * Implements the script commands that build, edit, read and write binary variables, plus the Bvar
 * and Bfind lookups that turn their contents back into strings. Binary variables are byte lists
 * held in script.BinaryVariables, under names that Bset, Bcopy and Bread require to begin with
 * '&'. Each command receives the split command line with the command name at index 0, may take a
 * leading '-' token of single-letter flags, and converts the 1-based positions scripts use into
 * list indexes. Bread, Bwrite and Btrunc move bytes between files and variables, while Bset, Bcopy
 * and Breplace change a variable in place. Bad arguments are reported with
 * Scripting.ShowScriptError and the script line, while Bwrite records file failures in
 * FileHandling.Ferr. GetBytes is the shared text-to-bytes step of Bset and Bwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class BinaryFiles
    {
        /// <summary>
        /// Holds one replacement rule for Breplace: Byte1 is the value looked for and Byte2 the
        /// value written in its place.
        /// </summary>
        private struct ByteByte
        {
            internal byte Byte1;
            internal byte Byte2;
        }

        /// <summary>
        /// Rewrites a binary variable in place from value pairs after its name, each pair mapping
        /// one byte value to another. It needs the command name, the variable and at least one
        /// pair, so fewer than four entries in param is an error.
        /// </summary>
        internal static void Breplace( string[] param, Script script, int line )
        {
            if ( param.Length < 4 )
            {
                Scripting.ShowScriptError( script, "/breplace: " + Language.InsufficientParameters, line );
                return;
            }


            string vari = param[1];
            // Only an existing variable can be edited; Breplace never creates one, and a null
            // script is reported through the same error path.
            if ( script == null || !script.BinaryVariables.ContainsKey( vari ) )
            {
                Scripting.ShowScriptError( script, "/breplace: " + Language.InvalidParameters, line );
                return;
            }

            var replace = new List<ByteByte>();
            // Pairs start at index 2, after the command and the variable name, and are read two at
            // a time.
            for ( int i = 2; i < param.Length; i += 2 )
            {
                // With an odd count of values the last one has no partner, so i steps back one and
                // the final pair becomes the last two values; for "/breplace &v 1 2 3" the rules
                // are 1 to 2 and 2 to 3.
                if ( i + 1 >= param.Length )
                    i--;
                string replace1 = param[i];
                string replace2 = param[i + 1];

                string number1 = Num.ExtractNumber( replace1 );
                string number2 = Num.ExtractNumber( replace2 );

                byte byte1;
                // When Num.ExtractNumber finds no number in a non-empty token, the token stands
                // for its first character's code, so "A" gives 65; a character above 255 makes
                // Convert.ToByte throw and the whole pair is skipped.
                if ( string.IsNullOrEmpty( number1 ) && replace1.Length > 0 )
                {
                    try
                    {
                        byte1 = Convert.ToByte( replace1[0] );
                    }
                    catch
                    {
                        continue;
                    }
                }
                else if ( !byte.TryParse( number1, out byte1 ) )
                {
                    continue;
                }

                byte byte2;
                if ( string.IsNullOrEmpty( number2 ) && replace2.Length > 0 )
                {
                    try
                    {
                        byte2 = Convert.ToByte( replace2[0] );
                    }
                    catch
                    {
                        continue;
                    }
                }
                else if ( !byte.TryParse( number2, out byte2 ) )
                {
                    continue;
                }

                // A later rule for the same source byte replaces an earlier one, so "1 2 1 3" maps
                // 1 to 3; the list holds at most one rule per source byte.
                for ( int replaceCounter = 0; replaceCounter < replace.Count; replaceCounter++ )
                {
                    var toReplace = replace[replaceCounter];
                    if ( toReplace.Byte1 == byte1 )
                    {
                        replace.RemoveAt( replaceCounter );
                        break;
                    }
                }
                replace.Add( new ByteByte { Byte1 = byte1, Byte2 = byte2 } );
            }

            List<byte> value = script.BinaryVariables[vari].Bvalue;
            // Each byte is rewritten at most once, by the single rule matching its original value,
            // so rules do not chain: with 1 to 2 and 2 to 3, a 1 becomes 2, not 3.
            for ( int variableCounter = 0; variableCounter < value.Count; variableCounter++ )
            {
                byte currByte = value[variableCounter];
                for ( int replaceCounter = 0; replaceCounter < replace.Count; replaceCounter++ )
                {
                    ByteByte toReplace = replace[replaceCounter];
                    if ( toReplace.Byte1 == currByte )
                    {
                        value[variableCounter] = toReplace.Byte2;
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Copies a byte range from one binary variable into another, creating the destination if
        /// needed. The arguments after the optional flags are destination, destination position,
        /// source, source position and length, with positions 1-based.
        /// </summary>
        internal static void Bcopy( string[] param, Script script, int line )
        {
            if ( script == null )
                return;

            int paramCounter = 1;

            bool create = false;
            bool cut = false;

            // Flag letters: c trims the destination after the copied bytes and z zeroes the copied
            // source range; other letters are ignored.
            if ( paramCounter < param.Length && !string.IsNullOrEmpty( param[paramCounter] ) && param[paramCounter][0] == '-' )
            {
                for ( int i = 0; i < param[paramCounter].Length; i++ )
                {
                    switch ( param[paramCounter][i] )
                    {
                        case 'c':
                            create = true;
                            break;
                        case 'z':
                            cut = true;
                            break;
                    }
                }
                paramCounter++;
            }

            // Five values must follow the flags, the last being the length at param[paramCounter +
            // 4].
            if ( paramCounter + 4 >= param.Length )
            {
                Scripting.ShowScriptError( script, "/bcopy: " + Language.InsufficientParameters, line );
                return;
            }

            string destination = param[paramCounter++];
            if ( !destination.StartsWith( "&", StringComparison.Ordinal ) || destination.Length == 1 )
            {
                Scripting.ShowScriptError( script, "/bcopy: " + Language.InvalidParameters, line );
                return;
            }
            // A destination position of -1 appends at the end; 0 and anything below -1 are
            // rejected.
            int destinationPosition = Num.ToInt( param[paramCounter++], 1 );
            if ( destinationPosition < -1 || destinationPosition == 0 )
            {
                Scripting.ShowScriptError( script, "/bcopy: " + Language.InvalidParameters, line );
                return;
            }

            string source = param[paramCounter++];
            if ( !source.StartsWith( "&", StringComparison.Ordinal ) || source.Length == 1 )
            {
                Scripting.ShowScriptError( script, "/bcopy: " + Language.InvalidParameters, line );
                return;
            }
            int sourcePosition = Num.ToInt( param[paramCounter++], 1 );
            // The source must already exist and the start must fall inside it, so copying from an
            // empty variable always fails here.
            if ( sourcePosition < 1 || !script.BinaryVariables.ContainsKey( source ) || sourcePosition > script.BinaryVariables[source].Bvalue.Count )
            {
                Scripting.ShowScriptError( script, "/bcopy: " + Language.InvalidParameters, line );
                return;
            }

            bool insert = destinationPosition == -1;
            if ( destinationPosition < 1 )
                destinationPosition = 1;
            if ( sourcePosition < 1 )
                sourcePosition = 1;
            // Converts the 1-based source position to a list index.
            sourcePosition = sourcePosition - 1;

            int length = Num.ToInt( param[paramCounter], 1 );

            var sourceBvarValue = script.BinaryVariables[source];
            // A length of -1 copies to the end of the source, and any longer length is cut back to
            // what remains: with 10 source bytes, start 8 (index 7) and length 5, three bytes are
            // copied.
            if ( length == -1 )
                length = sourceBvarValue.Bvalue.Count - sourcePosition;

            if ( sourcePosition + length > sourceBvarValue.Bvalue.Count )
                length = sourceBvarValue.Bvalue.Count - sourcePosition;

            // A length of 0 or below ends the command without touching either variable.
            if ( length < 1 )
                return;

            // GetRange builds a new list before the cut step zeroes the source, so the copy keeps
            // the original bytes even when source and destination are the same variable.
            List<byte> recievedBytes = sourceBvarValue.Bvalue.GetRange( sourcePosition, length );

            // Cutting does not shorten the source; the copied range is overwritten with zero bytes
            // and the length stays the same.
            if ( cut )
            {
                for ( int i = sourcePosition; i < sourcePosition + length; i++ )
                {
                    sourceBvarValue.Bvalue[i] = 0;
                }
            }

            UserVariable destinationVar;
            if ( !script.BinaryVariables.ContainsKey( destination ) )
            {
                destinationVar = new UserVariable( destination );
                script.BinaryVariables.Add( destination, destinationVar );
            }
            else
                destinationVar = script.BinaryVariables[destination];

            // Append mode writes at the current end; otherwise the 1-based position becomes an
            // index.
            if ( insert )
                destinationPosition = destinationVar.Bvalue.Count;
            else
                destinationPosition = destinationPosition - 1;

            bool overwrite = false;
            // A start past the end is reached by padding with zero bytes: a 3-byte destination
            // written at position 6 gets zeros at indices 3 and 4 before the copy lands at index
            // 5.
            if ( destinationPosition > destinationVar.Bvalue.Count )
            {
                overwrite = true;
                for ( int i = destinationVar.Bvalue.Count; i < destinationPosition; i++ )
                {
                    destinationVar.Bvalue.Add( 0 );
                }
            }

            // Bytes inside the current length are overwritten and the rest are appended; overwrite
            // records that the destination grew, either here or by the padding above.
            for ( int i = 0; i < recievedBytes.Count; i++ )
            {
                int posCounter = destinationPosition + i;
                if ( posCounter >= destinationVar.Bvalue.Count )
                {
                    overwrite = true;
                    destinationVar.Bvalue.Add( recievedBytes[i] );
                }
                else
                    destinationVar.Bvalue[posCounter] = recievedBytes[i];
            }

            // With c the destination is trimmed to end right after the copied bytes, but only when
            // it did not grow; when it grew, the copy already ends at the new end.
            if ( create && !overwrite )
            {
                int byteCounter = destinationPosition + length;
                if ( byteCounter > destinationVar.Bvalue.Count )
                    byteCounter = destinationVar.Bvalue.Count;

                destinationVar.Bvalue = destinationVar.Bvalue.GetRange( 0, byteCounter );
            }
        }

        /// <summary>
        /// Removes each binary variable named after the command; names that do not exist are
        /// skipped silently.
        /// </summary>
        internal static void Bunset( string[] param, Script script )
        {
            if ( script == null )
                return;
            for ( int i = 1; i < param.Length; i++ )
            {
                if ( script.BinaryVariables.ContainsKey( param[i] ) )
                    script.BinaryVariables.Remove( param[i] );
            }
        }
        /// <summary>
        /// Writes bytes into a binary variable at a 1-based position, creating the variable when
        /// needed. After the optional flags come the variable name, the position and the values.
        /// </summary>
        internal static void Bset( string[] param, Script script, int line )
        {
            if ( script == null )
                return;

            int paramCounter = 1;

            bool textMode = false;
            bool create = false;
            bool append = false;
            bool binglobal = false;

            // Flag letters: t treats the values as text, c trims the variable to the position
            // before writing, a is handed to GetBytes as its encode argument in text mode, and z
            // resets the variable to empty and ignores all other arguments.
            if ( paramCounter < param.Length && !string.IsNullOrEmpty( param[paramCounter] ) && param[paramCounter][0] == '-' )
            {
                for ( int i = 0; i < param[paramCounter].Length; i++ )
                {
                    switch ( param[paramCounter][i] )
                    {
                        case 't':
                            textMode = true;
                            break;
                        case 'c':
                            create = true;
                            break;
                        case 'a':
                            append = true;
                            break;
                        case 'z':
                            binglobal = true;
                            break;
                    }
                }
                paramCounter++;
            }

            string variable = paramCounter < param.Length ? param[paramCounter++] : null;

            // The name must begin with '&', and unless z is given at least a position and one
            // value must follow it.
            if ( string.IsNullOrEmpty( variable ) || variable[0] != '&' || !( binglobal || paramCounter + 1 < param.Length ) )
            {
                Scripting.ShowScriptError( script, "/bset: " + Language.InsufficientParameters, line );
                return;
            }

            // With z an existing variable is emptied rather than removed, so it stays defined.
            if ( binglobal )
            {
                if ( !script.BinaryVariables.ContainsKey( variable ) )
                {
                    script.BinaryVariables.Add( variable, new UserVariable( variable ) );
                }
                else
                    script.BinaryVariables[variable].Bvalue.Clear();
                return;
            }

            bool insert = false;
            // A position with no number in it is an error.
            string extractNumber = Num.ExtractNumber( param[paramCounter] );
            if ( string.IsNullOrEmpty( extractNumber ) )
            {
                Scripting.ShowScriptError( script, "/bset: " + Language.InvalidParameters, line );
                return;
            }

            // -1 means append at the current end; 0 and other negatives start at index 0; any
            // other value is converted from 1-based to an index.
            int startAt = Num.ToInt( extractNumber, 1 );
            if ( startAt == -1 )
                insert = true;
            else if ( startAt < 1 )
                startAt = 0;
            else
                startAt--;
            paramCounter++;

            var parsedBytes = new List<byte>();
            if ( textMode )
            {
                try
                {
                    // In text mode all remaining tokens are joined back with single spaces and
                    // turned into bytes by GetBytes.
                    parsedBytes.AddRange( GetBytes( string.Join( " ", param, paramCounter, param.Length - paramCounter ), append ) );
                }
                catch ( OutOfMemoryException )
                {
                    Scripting.ShowScriptError( script, "/bset: " + Language.OutOfMemory, line );
                    return;
                }
            }
            else
            {
                for ( int i = paramCounter; i < param.Length; i++ )
                {
                    // A token starting with a digit is reduced to its number by Num.ExtractNumber;
                    // any other token is tried as written, so a leading minus sign still parses.
                    string number = param[i].Length > 0 && char.IsNumber( param[i][0] ) ? Num.ExtractNumber( param[i] ) : param[i];
                    // Numeric tokens become one byte each; a token that is not a number adds the
                    // code of its first character, so "A" adds 65, and an empty token adds
                    // nothing.
                    if ( long.TryParse( number, out long num ) )
                    {
                        // Values of 256 or more keep only their low eight bits, so 300 is stored
                        // as 44 and 256 as 0.
                        if ( num < 256L )
                        {
                            parsedBytes.Add( (byte)num );
                        }
                        else
                        {
                            num = num & 255L;
                            parsedBytes.Add( (byte)num );
                        }
                    }
                    else if ( !string.IsNullOrEmpty( number ) )
                        parsedBytes.Add( (byte)param[i][0] );
                }
            }

            UserVariable binvar;
            if ( !script.BinaryVariables.ContainsKey( variable ) )
            {
                binvar = new UserVariable( variable );
                script.BinaryVariables.Add( variable, binvar );
            }
            else
                binvar = script.BinaryVariables[variable];

            // In append mode the write starts at the current length, after the variable has been
            // found or created.
            if ( insert )
                startAt = binvar.Bvalue.Count;
            // With c everything from the start position on is dropped first, so the written bytes
            // become the new end unless the variable was shorter than the start.
            if ( create )
                binvar.Bvalue = binvar.Bvalue.GetRange( 0, startAt > binvar.Bvalue.Count ? binvar.Bvalue.Count : startAt );

            // When the write reaches past the end, the variable is grown with zero bytes to
            // exactly the final length: 2 existing bytes, position 5 (index 4) and 3 values give a
            // length of 7, with zeros at indices 2 to 6 before the values fill 4 to 6.
            int newVarNewLength = startAt + parsedBytes.Count;
            if ( newVarNewLength > binvar.Bvalue.Count )
            {
                try
                {
                    binvar.Bvalue.AddRange( new byte[Math.Abs( binvar.Bvalue.Count - ( newVarNewLength ) )] );
                }
                catch ( OutOfMemoryException )
                {
                    Scripting.ShowScriptError( script, "/bset: " + Language.OutOfMemory, line );
                    return;
                }
            }
            // The values are then copied over the existing or padded slots one by one.
            for ( int i = 0; i < parsedBytes.Count; i++ )
            {
                binvar.Bvalue[startAt + i] = parsedBytes[i];
            }
        }

        /// <summary>
        /// Sets a file to a given byte size while keeping its leading bytes; the arguments are the
        /// file name and the size.
        /// </summary>
        internal static void Btrunc( string[] param, Script script, int line )
        {
            // The arguments after the command are rejoined and split again with
            // Strings.SplitQuotes before use.
            var paramsNoCommand = Strings.SplitQuotes( string.Join( " ", param, 1, param.Length - 1 ), false );
            if ( paramsNoCommand.Count < 2 )
            {
                Scripting.ShowScriptError( script, "/btrunc: " + Language.InsufficientParameters, line );
                return;
            }

            // Files.FindPath resolves the name; a non-numeric size becomes 0, which leaves an
            // empty file.
            string filename = Files.FindPath( paramsNoCommand[0] );
            int size = Num.ToInt( paramsNoCommand[1], 0 );

            // Any exception in this block, including the one a negative size causes when the array
            // is made, is swallowed and nothing is reported.
            try
            {
                // The buffer has the target size, so the old file's first bytes are read into it
                // and whatever Read does not fill stays zero; a missing file becomes that many
                // zero bytes. A 10-byte file with size 4 keeps its first 4 bytes, and with size 12
                // it gains two zero bytes.
                var destByte = new byte[size];
                if ( File.Exists( filename ) )
                {
                    using ( FileStream stream = File.Open( filename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read ) )
                    {
                        stream.Read( destByte, 0, destByte.Length );
                    }
                }

                // FileMode.Create replaces the file, so it ends up exactly the buffer's length.
                using ( FileStream stream = File.Open( filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read ) )
                {
                    stream.Write( destByte, 0, destByte.Length );
                }
            }
            catch ( Exception ) { }
        }

        /// <summary>
        /// Reads bytes from a file into a binary variable, replacing its content. After the
        /// optional flags come the file name, byte offset, length and variable name.
        /// </summary>
        internal static void Bread( string[] param, Script script, int line )
        {

            var paramList = Strings.SplitQuotes( string.Join( " ", param, 1, param.Length - 1 ), false );

            int paramCounter = 0;
            bool text = false;
            bool ascii = false;
            // Flag letters: t stops at the first line break and converts the text, and a keeps
            // text that is all ASCII as read; other letters are ignored.
            if ( paramCounter < paramList.Count && !string.IsNullOrEmpty( paramList[paramCounter] ) && paramList[paramCounter][0] == '-' )
            {
                for ( int i = 0; i < paramList[paramCounter].Length; i++ )
                {
                    switch ( paramList[paramCounter][i] )
                    {
                        case 't':
                            text = true;
                            break;
                        case 'a':
                            ascii = true;
                            break;
                    }
                }
                paramCounter++;
            }

            // Four values must follow the flags.
            if ( paramCounter + 4 > paramList.Count )
            {
                Scripting.ShowScriptError( script, "/bread: " + Language.InsufficientParameters, line );
                return;
            }

            string filename = Files.FindPath( paramList[paramCounter++] );
            // The offset is a 0-based byte offset passed straight to Seek, unlike the 1-based
            // positions of the variable commands; non-numeric values become 0, and a length of 0
            // reads nothing.
            int startAt = Num.ToInt( paramList[paramCounter++], 0 );
            int readLength = Num.ToInt( paramList[paramCounter++], 0 );
            string variable = paramList[paramCounter];

            // The name must be '&' plus at least one more character.
            if ( variable.Length < 2 || variable[0] != '&' )
            {
                Scripting.ShowScriptError( script, "/bread: " + Language.InvalidParameters, line );
                return;
            }

            if ( !File.Exists( filename ) )
            {
                Scripting.ShowScriptError( script, string.Format( "/bread: " + Language.NoSuchFile0, filename ), line );
                return;
            }

            UserVariable binvar;
            if ( !script.BinaryVariables.ContainsKey( variable ) )
            {
                binvar = new UserVariable( variable );
                script.BinaryVariables.Add( variable, binvar );
            }
            else
                binvar = script.BinaryVariables[variable];

            // The old content is cleared before the file is opened, so a failed read leaves the
            // variable empty.
            binvar.Bvalue.Clear();

            try
            {
                var bytes = new List<byte>();
                using ( FileStream fileReader = File.Open( filename, FileMode.Open, FileAccess.Read, FileShare.Read ) )
                {
                    int readDone = 0;

                    fileReader.Seek( startAt, SeekOrigin.Begin );
                    int chr;
                    // readDone counts the byte just read, so the loop adds at most readLength
                    // bytes; in text mode a CR or LF ends the read and is not stored.
                    while ( ( chr = fileReader.ReadByte() ) >= 0 )
                    {
                        readDone++;
                        if ( readDone > readLength || ( text && ( chr == '\r' || chr == '\n' ) ) )
                            break;
                        bytes.Add( (byte)chr );
                    }
                }

                if ( text )
                {
                    // Text is decoded with Strings.DecodeString and re-encoded as UTF-8, except
                    // when a is set and every byte is ASCII, in which case the raw bytes are kept.
                    if ( !ascii || !Other.IsAscii( bytes ) )
                    {
                        var tmpBytes = new List<byte>();
                        tmpBytes.AddRange( bytes );

                        bytes.Clear();
                        bytes.AddRange( Encoding.UTF8.GetBytes( Strings.DecodeString( tmpBytes.ToArray() ) ) );
                    }
                }

                binvar.Bvalue.AddRange( bytes );
            }
            catch ( Exception )
            {
                // Any failure after the variable was cleared, a Seek error included, is reported
                // as being unable to open the file.
                Scripting.ShowScriptError( script, string.Format( "/bread: " + Language.UnableToOpen0, filename ), line );
            }
        }

        /// <summary>
        /// Writes literal text, a variable's value or a binary variable's bytes to a file, at a
        /// byte offset or at its end. FileHandling.Ferr is set to "0" first and to "1" if the file
        /// operation throws.
        /// </summary>
        internal static void Bwrite( string[] param, Script script, int line )
        {
            FileHandling.Ferr = "0";

            var paramList = Strings.SplitQuotes( string.Join( " ", param, 1, param.Length - 1 ), true );

            int paramCounter = 0;

            bool textPassedInByVar = false;
            bool asciiMode = false;
            bool cut = false;

            // Flag letters: a is handed to GetBytes as its encode argument, c truncates the file
            // right after the written bytes, and t makes the data literal text even when it starts
            // with % or &.
            if ( paramCounter < paramList.Count && !string.IsNullOrEmpty( paramList[paramCounter] ) && paramList[paramCounter][0] == '-' )
            {
                for ( int i = 0; i < paramList[paramCounter].Length; i++ )
                {
                    switch ( paramList[paramCounter][i] )
                    {
                        case 'a':
                            asciiMode = true;
                            break;
                        case 'c':
                            cut = true;
                            break;
                        case 't':
                            textPassedInByVar = true;
                            break;
                    }
                }
                paramCounter++;
            }

            // At least a file name, an offset and one more value are needed.
            if ( paramCounter + 3 > paramList.Count )
            {
                Scripting.ShowScriptError( script, "/bwrite: " + Language.InsufficientParameters, line );
                return;
            }

            string filename = Files.FindPath( paramList[paramCounter++] );
            // A non-numeric offset becomes -1, which appends; other values are byte offsets from
            // the start of the file.
            long writeAt = Num.ToLong( paramList[paramCounter++], -1L );

            long writeLen = -1L;
            // A numeric third value is taken as a byte limit; otherwise it is the start of the
            // data and all of the data is written.
            if ( Num.IsIntNumeric( paramList[paramCounter] ) )
            {
                writeLen = Num.ToLong( paramList[paramCounter], -1L );
                paramCounter++;
            }

            // With nothing left to write the command returns; an explicit limit of 0 makes this
            // silent instead of an error.
            if ( paramCounter >= paramList.Count || paramList[paramCounter].Length == 0 )
            {
                if ( writeLen != 0 )
                    Scripting.ShowScriptError( script, "/bwrite: " + Language.InsufficientParameters, line );
                return;
            }

            byte[] parsedParams;

            // A %name token is looked up first in the script's variables, then in the global ones,
            // and its value is turned into bytes by GetBytes.
            if ( !textPassedInByVar && paramList[paramCounter][0] == '%' )
            {
                if ( script != null && script.UserVariables.ContainsKey( paramList[paramCounter] ) )
                    parsedParams = GetBytes( script.UserVariables[paramList[paramCounter]].Val, asciiMode );
                else if ( Scripting.GlobalVariables.ContainsKey( paramList[paramCounter] ) )
                    parsedParams = GetBytes( Scripting.GlobalVariables[paramList[paramCounter]].Val, asciiMode );
                else
                {
                    Scripting.ShowScriptError( script, "/bwrite: " + Language.InvalidParameters, line );
                    return;
                }
            }
            else if ( !textPassedInByVar && paramList[paramCounter][0] == '&' )
            {
                // An &name token must be an existing binary variable of this script, and its bytes
                // are written unchanged.
                if ( script == null || !script.BinaryVariables.ContainsKey( paramList[paramCounter] ) )
                {
                    Scripting.ShowScriptError( script, "/bwrite: " + Language.InvalidParameters, line );
                    return;
                }
                parsedParams = script.BinaryVariables[paramList[paramCounter]].Bvalue.ToArray();
            }
            else
            {
                // Any other data is every remaining token joined with single spaces.
                string paramString = string.Join( " ", paramList.ToArray(), paramCounter, paramList.Count - paramCounter );
                parsedParams = GetBytes( paramString, asciiMode );
            }

            try
            {
                // Offset -1 opens the file in append mode; any other offset opens or creates it
                // and seeks there, overwriting what is at that place.
                using ( FileStream stream = File.Open( filename, writeAt == -1L ? FileMode.Append : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read ) )
                {
                    if ( writeAt > -1L )
                        stream.Seek( writeAt, SeekOrigin.Begin );
                    using ( var writer = new BinaryWriter( stream, Encoding.UTF8 ) )
                    {
                        // A limit larger than the data is clamped to the data length, so the count
                        // never passes the end of parsedParams.
                        if ( writeLen == -1L )
                            writer.Write( parsedParams );
                        else
                            writer.Write( parsedParams, 0, (int)( writeLen > parsedParams.Length ? parsedParams.Length : writeLen ) );

                        if ( cut )
                        {
                            // The cut point is just after the last written byte: in append mode
                            // the stream position, otherwise the offset plus the bytes written, so
                            // offset 10 with 4 bytes gives 14, and SetLength drops everything
                            // after it.
                            long len = writeAt == -1L ? stream.Position : writeAt + ( writeLen == -1L || writeLen > parsedParams.Length ? parsedParams.Length : writeLen );
                            if ( len <= stream.Length )
                                stream.SetLength( len );
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                // Failures are not shown to the script; only Ferr and a message passed to
                // Tools.SDebug record them.
                FileHandling.Ferr = "1";
                Tools.SDebug( "/bwrite: " + ex.Message );
            }
        }

        /// <summary>
        /// Converts text to bytes for Bset and Bwrite: when encode is set and Other.IsAscii accepts
        /// the text Strings.GetBytes is used, otherwise Strings.Encode32.
        /// </summary>
        internal static byte[] GetBytes( string data, bool encode )
        {
            return encode && Other.IsAscii( data )
                ? Strings.GetBytes( data ).ToArray()
                : Strings.Encode32( data );
        }

        /// <summary>
        /// Handle $bvar
        /// </summary>
        /// <param name="parameters">The parameters parsed in</param>
        /// <param name="property">The property to format the bytes with</param>
        /// <param name="script">Which script we are using this for</param>
        /// <param name="line">The current line of the script</param>
        /// <returns></returns>
        internal static string Bvar( List<string> parameters, string property, Script script, int line )
        {
            // Spaces are removed from the range and length arguments, so "2 - 4" reads as "2-4".
            if ( parameters.Count > 1 )
            {
                parameters[1] = parameters[1].Replace( " ", string.Empty );
                if ( parameters.Count > 2 )
                    parameters[2] = parameters[2].Replace( " ", string.Empty );
            }

            // Any empty or all-space argument makes the result an empty string.
            foreach ( string parameter in parameters )
            {
                if ( string.IsNullOrEmpty( parameter.Trim( ' ' ) ) )
                    return string.Empty;
            }

            if ( !script.BinaryVariables.ContainsKey( parameters[0] ) )
            {
                // For a variable that does not exist, a lone range containing '-' is an error,
                // while a position with no number, or one Strings.Compare matches to "0", gives
                // "0".
                if ( parameters.Count == 2 )
                {
                    if ( parameters[1].IndexOf( "-", StringComparison.Ordinal ) > -1 )
                    {
                        Scripting.ShowScriptError( script, "$bvar: " + Language.InvalidParameters, line );
                        return string.Empty;
                    }

                    string num = Num.ExtractNumber( parameters[1] );
                    if ( string.IsNullOrEmpty( num ) || Strings.Compare( num, "0", false ) )
                        return "0";
                }
                else if ( parameters.Count == 3 )
                {
                    // With a third value, one above 1, or above 0 after a positive position, is an
                    // error; otherwise only a position with no number and third value 1, or
                    // position 0 with third value 0 or 1, gives "0".
                    string num1 = Num.ExtractNumber( parameters[1] );
                    string num2 = Num.ExtractNumber( parameters[2] );

                    int chunk = Num.ToInt( num1, 0 );
                    int algorithm = Num.ToInt( num2, 0 );
                    if ( algorithm > 1 || ( chunk > 0 && algorithm > 0 ) )
                    {
                        Scripting.ShowScriptError( script, "$bvar: " + Language.InvalidParameters, line );
                        return string.Empty;
                    }

                    if ( string.IsNullOrEmpty( num1 ) && algorithm == 1 )
                        return "0";

                    if ( Strings.Compare( num1, "0", false ) )
                    {
                        if ( string.IsNullOrEmpty( num2 ) )
                            return string.Empty;
                        if ( Strings.Compare( num2, "0", false ) || Strings.Compare( num2, "1", false ) )
                            return "0";
                    }
                }
                // Every other form for a missing variable gives an empty string.
                return string.Empty;
            }

            // With only the name, the name itself is returned.
            if ( parameters.Count == 1 )
                return parameters[0];

            var binvar = script.BinaryVariables[parameters[0]];
            int start = 1;
            int len = 1;

            if ( parameters.Count > 1 )
            {
                // The position argument is "N", "N-M" or "N-": start is N and len becomes the
                // count of bytes from N to M inclusive, while "N-" runs to the end once clamped
                // below. For example "3-5" gives start 3 and len 3.
                var split = parameters[1].Split( '-' );
                if ( split.Length > 0 )
                    start = Num.ToInt( split[0], 1 );
                if ( split.Length > 1 )
                {
                    if ( string.IsNullOrEmpty( split[1] ) )
                        len = binvar.Bvalue.Count + 1;
                    else
                        len = Num.ToInt( split[1], 1 );
                    // An end before the start gives zero bytes when it is exactly one less, as in
                    // "5-4", and otherwise runs from start to the end of the variable.
                    if ( len < start )
                    {
                        if ( ( len + 1 ) == start )
                            len = 0;
                        else
                            len = ( ( binvar.Bvalue.Count + 1 ) - start );
                    }
                    else
                        len = ( len - start ) + 1;
                }
                // start becomes a 0-based index here, as in the branch without a range.
                start--;
            }
            else
                start--;

            // A third argument overrides the length from the range; a non-numeric one becomes 0.
            if ( parameters.Count > 2 )
                len = Num.ToInt( parameters[2], 0 );
            // From here len is the exclusive end index: "3-5" gives start 2 and end 5, selecting
            // indices 2, 3 and 4.
            len = start + len;
            // A position of 0 or less makes start negative, and the byte count of the variable is
            // returned instead.
            if ( start < 0 )
                return binvar.Bvalue.Count.ToString();

            // The start and end are clamped into the variable, so a range past the end yields
            // fewer bytes or none.
            if ( start > binvar.Bvalue.Count )
                start = binvar.Bvalue.Count;
            if ( len < start )
                len = start;
            if ( len > binvar.Bvalue.Count )
                len = binvar.Bvalue.Count;

            // The selected bytes are copied into usableBytes, which .text and the default output
            // use.
            var usableBytes = new List<byte>();
            int text = -1;
            for ( int i = start; i < len; i++ )
            {
                usableBytes.Add( binvar.Bvalue[i] );
                if ( text == -1 && binvar.Bvalue[i] <= 0 )
                    text = usableBytes.Count - 1;
            }
            if ( text == -1 )
                text = usableBytes.Count;

            // The numeric properties need a selection of exactly one byte, end equal to start + 1,
            // and then read 2, 4 or 8 bytes from that position; a read past the end throws and
            // gives an empty string.
            switch ( property.ToLower() )
            {
                // The plain forms keep BitConverter's machine byte order: .sword and .word read
                // 16-bit signed and unsigned values, so on a little-endian machine bytes 1, 2 give
                // 513.
                case ".sword":
                    {
                        if ( start + 1 == len )
                        {
                            try
                            {
                                short shortResult = BitConverter.ToInt16( new byte[] { binvar.Bvalue[start], binvar.Bvalue[start + 1] }, 0 );
                                return shortResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                case ".word":
                    {
                        if ( start + 1 == len )
                        {
                            try
                            {
                                ushort ushortResult = BitConverter.ToUInt16( new byte[] { binvar.Bvalue[start], binvar.Bvalue[start + 1] }, 0 );
                                return ushortResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                // The n forms reverse the bytes before converting: on a little-endian machine
                // bytes 1, 2 give 258 here instead of the 513 from .word.
                case ".nword":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes2 = new byte[] { 0, binvar.Bvalue[start] };
                                intBytes2[0] = binvar.Bvalue[start + 1];
                                ushort ushortResult1 = BitConverter.ToUInt16( intBytes2, 0 );
                                return ushortResult1.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                case ".nsword":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes4 = new byte[] { 0, binvar.Bvalue[start] };
                                intBytes4[0] = binvar.Bvalue[start + 1];
                                short shortResult1 = BitConverter.ToInt16( intBytes4, 0 );
                                return shortResult1.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                // .long and .slong read 32-bit unsigned and signed values in machine order.
                case ".long":
                    {
                        if ( start + 1 == len )
                        {
                            try
                            {
                                uint uintResult = BitConverter.ToUInt32( new byte[] { binvar.Bvalue[start], binvar.Bvalue[start + 1], binvar.Bvalue[start + 2], binvar.Bvalue[start + 3] }, 0 );
                                return uintResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                case ".slong":
                    {
                        if ( start + 1 == len )
                        {
                            try
                            {
                                int slongResult = BitConverter.ToInt32( new byte[] { binvar.Bvalue[start], binvar.Bvalue[start + 1], binvar.Bvalue[start + 2], binvar.Bvalue[start + 3] }, 0 );
                                return slongResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                // Byte start + 3 goes to index 0 and byte start to index 3, reversing the order as
                // in .nword.
                case ".nlong":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes8 = new byte[] { 0, 0, 0, binvar.Bvalue[start] };
                                intBytes8[2] = binvar.Bvalue[start + 1];
                                intBytes8[1] = binvar.Bvalue[start + 2];
                                intBytes8[0] = binvar.Bvalue[start + 3];
                                uint uintResult1 = BitConverter.ToUInt32( intBytes8, 0 );
                                return uintResult1.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                case ".nslong":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes10 = new byte[] { 0, 0, 0, binvar.Bvalue[start] };
                                intBytes10[2] = binvar.Bvalue[start + 1];
                                intBytes10[1] = binvar.Bvalue[start + 2];
                                intBytes10[0] = binvar.Bvalue[start + 3];
                                int slongResult1 = BitConverter.ToInt32( intBytes10, 0 );
                                return slongResult1.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                // .uint64 and .sint64 read eight bytes in machine order.
                case ".uint64":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes = new byte[8];
                                for ( int j = 0; j < intBytes.Length; j++ )
                                {
                                    intBytes[j] = binvar.Bvalue[start + j];
                                }
                                ulong ulongResult = BitConverter.ToUInt64( intBytes, 0 );
                                return ulongResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                // The loop fills the array from its end, reversing the eight bytes.
                case ".nuint64":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes2 = new byte[8];
                                for ( int j = 0; j < intBytes2.Length; j++ )
                                {
                                    intBytes2[intBytes2.Length - j - 1] = binvar.Bvalue[start + j];
                                }
                                ulong ulongResult = BitConverter.ToUInt64( intBytes2, 0 );
                                return ulongResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                case ".sint64":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes4 = new byte[8];
                                for ( int j = 0; j < intBytes4.Length; j++ )
                                {
                                    intBytes4[j] = binvar.Bvalue[start + j];
                                }
                                long longResult = BitConverter.ToInt64( intBytes4, 0 );
                                return longResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                case ".nsint64":
                    {

                        if ( start + 1 == len )
                        {
                            try
                            {
                                var intBytes8 = new byte[8];
                                for ( int j = 0; j < intBytes8.Length; j++ )
                                {
                                    intBytes8[intBytes8.Length - j - 1] = binvar.Bvalue[start + j];
                                }
                                long longResult = BitConverter.ToInt64( intBytes8, 0 );
                                return longResult.ToString();
                            }
                            catch
                            {
                            }
                        }
                        return string.Empty;
                    }
                // .text decodes the selected bytes with Strings.DecodeString.
                case ".text":
                    {
                        return Strings.DecodeString( usableBytes.ToArray() );
                    }
            }

            //now to manually get it in bytes
            var sb = new StringBuilder();
            // Any other property lists the selected bytes as decimal numbers separated by single
            // spaces, such as "72 105".
            for ( int i = 0; i < usableBytes.Count; i++ )
            {
                sb.Append( usableBytes[i] );
                sb.Append( ' ' );
            }

            // Drops the trailing space; an empty selection gives an empty string.
            if ( sb.Length > 0 )
                sb.Length--;

            return sb.ToString();
        }

        /// <summary>
        /// Searches a binary variable for bytes, text or a regular expression and returns the
        /// 1-based position found, or a match result for .regextext, with "0" meaning nothing was
        /// found. parameters holds the name, the start position, the search value and, for regexes,
        /// an optional name.
        /// </summary>
        internal static string Bfind( List<string> parameters, string property, Script script )
        {
            // .text matches case-insensitively, .textcs takes tokens as text but matches exact
            // bytes, and .regextext uses MetaRegexExt.
            bool text = Strings.Compare( property, ".text", true );
            bool textScases = Strings.Compare( property, ".textcs", true );
            bool regexText = Strings.Compare( property, ".regextext", true );

            // A missing or empty variable, or an empty search value, gives "0" at once.
            if ( !script.BinaryVariables.ContainsKey( parameters[0] ) || script.BinaryVariables[parameters[0]].Bvalue.Count == 0 || parameters[2].Length == 0 )
                return "0";

            UserVariable binvar = script.BinaryVariables[parameters[0]];

            // The start position is 1-based, with anything below 1 treated as 1.
            int startPos = Num.ToInt( parameters[1], 1 );
            if ( startPos < 1 )
                startPos = 1;
            startPos--;

            if ( regexText )
            {
                if ( startPos > binvar.Bvalue.Count )
                    return "0";
                // The bytes from the start position on are decoded with Strings.DecodeStringNull
                // and searched as text.
                string binin = Strings.DecodeStringNull( binvar.Bvalue.GetRange( startPos, binvar.Bvalue.Count - startPos ).ToArray() );

                var metaRegexExt = new MetaRegexExt( parameters[2] );
                if ( !metaRegexExt.ValidRegex )
                    return "0";
                metaRegexExt.Matches( binin );

                // A fourth argument stores the regex under that name, replacing any earlier one;
                // without it the regex becomes RegularExp.MetaRegexExt. Either way the result is
                // "1" or "0" for a non-global pattern and the match count for a global one.
                if ( parameters.Count > 3 )
                {
                    RegularExp.RemoveMetaRegex( parameters[3] );
                    RegularExp.AddMetaRegex( parameters[3], metaRegexExt );

                    if ( !metaRegexExt.Global )
                    {
                        if ( metaRegexExt.CachedMatches.Count > 0 )
                            return "1";
                        return "0";
                    }
                    return metaRegexExt.CachedMatches.Count.ToString();
                }
                RegularExp.MetaRegexExt = metaRegexExt;

                if ( !metaRegexExt.Global )
                {
                    if ( metaRegexExt.CachedMatches.Count > 0 )
                        return "1";
                    return "0";
                }
                return metaRegexExt.CachedMatches.Count.ToString();
            }

            var searchbytes = new List<byte>();
            // Tokens are split on single spaces. A numeric token adds one byte, its value cast to
            // byte, while other tokens, and every token in the text modes, add their UTF-8 bytes
            // plus a space when another token follows. So "a 65" searches for 'a', ' ', 65, but
            // "65 a" for 65, 'a'.
            string[] searchSplit = parameters[2].Split( new[] { ' ' } );
            for ( int i = 0; i < searchSplit.Length; i++ )
            {
                if ( !Num.IsIntNumeric( searchSplit[i] ) || text || textScases )
                {
                    searchbytes.AddRange( Encoding.UTF8.GetBytes( searchSplit[i] ) );
                    if ( i + 1 < searchSplit.Length )
                        searchbytes.Add( (byte)' ' );
                }
                else
                    searchbytes.Add( (byte)Num.ToInt( searchSplit[i], 0 ) );
            }

            // A pattern longer than the variable cannot match.
            if ( searchbytes.Count == 0 || searchbytes.Count > binvar.Bvalue.Count )
                return "0";

            // Each position whose byte equals the first search byte is checked in full;
            // case-insensitive matching lowers each byte taken as a character code.
            for ( int i = startPos; i < binvar.Bvalue.Count; i++ )
            {
                if ( text )
                {
                    if ( char.ToLower( (char)binvar.Bvalue[i] ) != char.ToLower( (char)searchbytes[0] ) )
                        continue;
                }
                else
                {
                    if ( binvar.Bvalue[i] != searchbytes[0] )
                        continue;
                }
                // If the pattern would run past the end here, every later start is shorter still,
                // so the search ends with "0".
                if ( ( i + searchbytes.Count ) > binvar.Bvalue.Count )
                    return "0";

                int results = CompareArray( binvar.Bvalue, searchbytes, i, text );
                // A match returns the 1-based position of its first byte.
                if ( results != -1 )
                    return ( i + 1 ).ToString();
            }

            return "0";
        }

        /// <summary>
        /// Compares search against list from index currbyte and returns the index just past the
        /// match, or -1 at the first mismatch; the caller checks the bounds first.
        /// </summary>
        private static int CompareArray( IList<byte> list, IList<byte> search, int currbyte, bool ignorecase )
        {
            if ( ignorecase )
            {
                for ( int i = 0; i < search.Count; i++ )
                {
                    if ( char.ToLower( (char)list[currbyte] ) != char.ToLower( (char)search[i] ) )
                        return -1;
                    currbyte++;
                }
            }
            else
            {
                for ( int i = 0; i < search.Count; i++ )
                {
                    if ( list[currbyte] != search[i] )
                        return -1;
                    currbyte++;
                }
            }
            return currbyte;

        }
    }
}
