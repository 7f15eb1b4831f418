/*
 * Holds six text fields of a status record, each starting as "N/A". parseString fills all of them
 * at once from one semicolon-separated string, and the getters and setters read or replace each
 * field on its own.
 */
using System;

namespace ZENNEVEL.util
{
    class StatusBean
    {
        private String service = "N/A";
        private String activation = "N/A";
        private String expiration = "N/A";
        private String limit = "N/A";
        private String traffic = "N/A";
        private String used = "N/A";

        public StatusBean() { }
        public void parseString(String values)
        {
            // A null input leaves every field at its current value, which is "N/A" on a new
            // instance.
            if (values != null)
            {
                // Parts keep their positions, and empty ones are kept too: "a;;c;d;e;f" puts an
                // empty string into activation.
                String[] val = values.Split(";".ToCharArray());
                // At least six parts are needed, and any parts after the sixth are ignored. Five
                // parts, as in "s;a;e;l;t", change nothing, so no field is ever updated alone.
                if (val.Length > 5)
                {
                    setService(val[0]);
                    setActivation(val[1]);
                    setExpiration(val[2]);
                    setLimit(val[3]);
                    setTraffic(val[4]);
                    setUsed(val[5]);
                }
            }
        }
        public string getService()
        {
            return service;
        }

        public void setService(string service)
        {
            this.service = service;
        }

        public string getActivation()
        {
            return activation;
        }

        public void setActivation(string activation)
        {
            this.activation = activation;
        }

        public string getExpiration()
        {
            return expiration;
        }

        public void setExpiration(string expiration)
        {
            this.expiration = expiration;
        }

        public string getLimit()
        {
            return limit;
        }

        public void setLimit(string limit)
        {
            this.limit = limit;
        }

        public string getTraffic()
        {
            return traffic;
        }

        public void setTraffic(string traffic)
        {
            this.traffic = traffic;
        }
        public string getUsed()
        {
            return used;
        }

        public void setUsed(string used)
        {
            this.used = used;
        }
    }
}
