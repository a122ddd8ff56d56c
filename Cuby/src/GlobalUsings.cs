global using System;
global using System.Collections.Generic;
global using System.Numerics;
global using dalbeVia.Core;
global using dalbeVia.Net;
global using dalbeVia.Net.Replication;
