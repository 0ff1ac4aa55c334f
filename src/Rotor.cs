/*
 * Transforms text with a four-rotor letter substitution. Encrypt and Decrypt each run my_rotor
 * over the whole string once per input character, and every my_rotor call rebuilds the shared
 * static rotor state from fixed tables, so each pass starts from the same settings. Within a pass,
 * each ASCII letter goes through all rotors, in reverse order with inverted maps when decrypting.
 * After each letter the rotors step, with carries passed upward from rotor 0 by
 * advance_rotor_if_necessary. Other characters pass through unchanged.
 */
using System;

namespace UrbiUpComponent
{
    public class Rotor
    {
        private static int ALPHABET_LEN = 26;
        private static int NUM_YACC = 4;

        /// <summary>
        /// Shared by every call; my_rotor overwrites all its arrays at the start of each pass, so
        /// no state carries from one pass to the next.
        /// </summary>
        private static rotor_type rotor_array = new rotor_type();

        /// <summary>
        /// Maps an ASCII letter of either case to 0-25, e.g. 'c' becomes 'C' and then 'C' - 'A' =
        /// 2; text characters reach it only after isalpha has accepted them.
        /// </summary>
        private static int l2n(Char X)     // converte da lettera a numero
        {
            return X.ToString().ToUpper().ToCharArray()[0] - 'A';
        }

        private static string n2l(int X)    //converte da numero a lettera
        {
            return "" + (Char)(X + 'A');
        }

        /// <summary>
        /// Applies my_rotor as many times as the input has characters, feeding each output into the
        /// next pass; an empty string is returned unchanged.
        /// </summary>
        public static string Encrypt(string si) // Metodo per criptare una stringa
        {
            int c;
            Char[] a = si.ToCharArray();  // trasforma la string in un array di Char
            for (c = 0; c < a.Length; c++)
            {
                si = my_rotor(si, 0);
            }
            return si;
        }

        /// <summary>
        /// Same repeated passes as Encrypt, but with the decrypt flag set so each pass uses
        /// inverted maps and reverse rotor order.
        /// </summary>
        public static string Decrypt(string si) // Metodo per decriptare una stringa
        {
            int c;
            Char[] a = si.ToCharArray();  // trasforma la string in un array di Char
            for (c = 0; c < a.Length; c++)
            {
                si = my_rotor(si, 1);
            }
            return si;
        }

        /// <summary>
        /// Steps rotor i and returns the carry for the rotor above it. The old position rpi is read
        /// before stepping, and the carry is advance[i, rpi]. Rotor 0 always moves by one, wrapping
        /// from 25 to 0. A higher rotor first recurses to rotor i-1 and moves by that carry only
        /// when it is nonzero; otherwise it stays put and returns 0.
        /// </summary>
        private static int advance_rotor_if_necessary(int i)
        {
            int rpi = rotor_array.position[i];

            if (i == 0)
            {
                rotor_array.position[0]++;
                rotor_array.position[0] %= (char)ALPHABET_LEN;
                return rotor_array.advance[i, rpi];

            }
            else
            {
                int rc = advance_rotor_if_necessary(i - 1);
                if (rc != 0)
                {
                    rotor_array.position[i] += (char)rc;
                    rotor_array.position[i] %= (char)ALPHABET_LEN;
                    return rotor_array.advance[i, rpi];
                }
                else
                {
                    return 0;
                }

            }
        }

        private static string my_rotor(String stringX, int decrypt)
        {
            char c;

            // questa è fissa
            string yacc_init = "YACC";
            //-----------------------



            int i;          //contatore principale
            int j;

            Char[] text = stringX.ToCharArray();     //have to convert since 'string' objects are immutable


            // Each pass reallocates every table, so the changes made by the decrypt inversion
            // below never reach the next pass.
            rotor_array.advance = new char[NUM_YACC, ALPHABET_LEN];
            rotor_array.map = new char[NUM_YACC, ALPHABET_LEN];
            rotor_array.position = new char[NUM_YACC];
            rotor_array.id = new char[NUM_YACC];


            rotor_array.id[0] = '0';
            rotor_array.id[1] = '1';
            rotor_array.id[2] = '2';
            rotor_array.id[3] = '3';


            for (i = 0; i < ALPHABET_LEN; i++)
            {
                rotor_array.map[0, i] = "WGMKRUYTBZHCNXFDJLPEVOAQSI"[i];
                rotor_array.map[1, i] = "IOHCFPTVMGDAZJYUWKXRLNQSBE"[i];
                rotor_array.map[2, i] = "SQULCBZXIRKAHJPOMEYFWVNGTD"[i];
                rotor_array.map[3, i] = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[i];

                rotor_array.advance[0, i] = "AAAAAAAAAAAAAAAAAAAAAAAAAB"[i];
                rotor_array.advance[1, i] = "AAAAAAAAAAAAAAAAAAAAAAAAAB"[i];
                rotor_array.advance[2, i] = "AAAAAAAAAAAAAAAAAAAAAAAAAB"[i];
                rotor_array.advance[3, i] = "AAAAAAAAAAAAAAAAAAAAAAAAAB"[i];

            }   //end for


            for (i = 0; i < ALPHABET_LEN; i++)
            {
                rotor_array.map[0, i] = (char)(l2n(rotor_array.map[0, i]));
                rotor_array.map[1, i] = (char)(l2n(rotor_array.map[1, i]));
                rotor_array.map[2, i] = (char)(l2n(rotor_array.map[2, i]));
                rotor_array.map[3, i] = (char)(l2n(rotor_array.map[3, i]));

                rotor_array.advance[0, i] = (char)(l2n(rotor_array.advance[0, i]));
                rotor_array.advance[1, i] = (char)(l2n(rotor_array.advance[1, i]));
                rotor_array.advance[2, i] = (char)(l2n(rotor_array.advance[2, i]));
                rotor_array.advance[3, i] = (char)(l2n(rotor_array.advance[3, i]));
            }   //end for

            // Start positions come from the four letters of yacc_init converted with l2n, e.g. 'Y'
            // gives 24 and 'C' gives 2; NUM_YACC must not exceed the length of yacc_init.
            for (i = 0; i < NUM_YACC; i++)
            {
                rotor_array.position[i] = (char)(l2n(yacc_init[i]));
            }   //end for

            // For decryption each map row is replaced by its inverse: if map[i, x] == j, the new
            // map[i, j] is x. The search assumes each row holds every value 0-25; a missing value
            // would push x past the end of mtemp.
            if (decrypt == 1)
            {
                Char[] mtemp = new char[ALPHABET_LEN];

                for (i = 0; i < NUM_YACC; i++)
                {
                    // The row is copied first because the loop below overwrites map[i, j] while it
                    // still needs the row's original values.
                    for (j = 0; j < ALPHABET_LEN; j++)
                    {
                        mtemp[j] = rotor_array.map[i, j];
                    }   //end for


                    for (j = 0; j < ALPHABET_LEN; j++)
                    {
                        int x = 0;
                        while (mtemp[x] != j)
                        {
                            x++;
                        }   //end while

                        rotor_array.map[i, j] = (char)x;

                    }   //end for

                }   //end for

            }   //end if


            for (int pi = 0; pi < text.Length; pi++)
            {
                c = text[pi];
                if (isalpha(c))
                {
                    c = (char)l2n(c);

                    if (decrypt == 0)
                    {
                        for (i = 0; i < NUM_YACC; i++)
                        {
                            // Each rotor shifts by its position, substitutes, then shifts back.
                            // With c = 2 and position 24, (2 + 24) % 26 = 0 selects map[i, 0], and
                            // that result r becomes (r - 24 + 26) % 26.
                            c = (char)((c + rotor_array.position[i]) % ALPHABET_LEN);
                            c = (char)(rotor_array.map[i, c] % ALPHABET_LEN);

                            c = (char)((c - rotor_array.position[i] + ALPHABET_LEN) % ALPHABET_LEN);


                        }   //end for

                    }
                    else
                    {
                        // Decryption walks the rotors from last to first with the inverted maps,
                        // the opposite order to encryption.
                        for (i = NUM_YACC - 1; i >= 0; i--)
                        {
                            c = (char)((c + rotor_array.position[i]) % ALPHABET_LEN);
                            c = (char)(rotor_array.map[i, c] % ALPHABET_LEN);

                            c = (char)((c - rotor_array.position[i] + ALPHABET_LEN) % ALPHABET_LEN);


                        }   //end for

                    }   //end else

                    // The result is always an uppercase letter, so lowercase input comes back in
                    // uppercase.
                    c = (char)(n2l(c)[0]);

                    // Rotors step only after a letter; the call starts at the top rotor and
                    // recurses down to rotor 0, while non-letters leave every position unchanged.
                    advance_rotor_if_necessary(NUM_YACC - 1);

                }
                text[pi] = c;
            }

            return new String(text);
        }

        /// <summary>
        /// Only ASCII A-Z (65-90) and a-z (97-122) count, so digits, punctuation and accented
        /// letters are copied as they are.
        /// </summary>
        private static bool isalpha(char c)
        {
            if (c >= 65 && c <= 90 || c >= 97 && c <= 122)
                return true;
            else
                return false;
        }
    }


    /// <summary>
    /// Holds the per-rotor tables as small numbers stored in char, each indexed first by rotor
    /// number.
    /// </summary>
    class rotor_type
    {
        // Prima dimensione: NUMEROROTORE
        // seconda dimensione: ALFABETO DI DEFAULT
        public Char[,] map;

        // Prima dimensione: NUMEROROTORE
        // seconda dimensione: SEQUENZELEVE PER OGNI ROTORE
        public Char[,] advance;

        // Posizione di ciascun rotore
        public Char[] position;

        // ID rotori
        public Char[] id;

    }
}
