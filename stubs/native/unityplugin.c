/* Stand-in for the native plug-in "unityplugin" that TelromexPlugin imports. Each export returns the
   value of the environment variable of its own name, or NULL when that variable is not set; the
   memory stays the environment's, as TelromexPlugin expects of the native side. */
#include <stdlib.h>

#define VALUE(name) const char *name(void) { return getenv(#name); }

VALUE(sa) VALUE(saa) VALUE(saacc) VALUE(saacca) VALUE(saaccosp) VALUE(saaccosps) VALUE(saadi) VALUE(saage) VALUE(saahb) VALUE(saapc) VALUE(saas) VALUE(saasb) VALUE(saasba) VALUE(sacr) VALUE(sagsi)
VALUE(sagui) VALUE(saggaid) VALUE(sagupdt) VALUE(sagbai) VALUE(sagbdm) VALUE(sagvcfr) VALUE(sant) VALUE(saoe) VALUE(saogic) VALUE(saogig) VALUE(saogip) VALUE(saogp) VALUE(saogpfal)
VALUE(saogpfl) VALUE(saogpsl) VALUE(saogr) VALUE(saur) VALUE(saurf) VALUE(saurfat) VALUE(saurfc) VALUE(saurr) VALUE(saursp) VALUE(saurst) VALUE(sauraf) VALUE(sc) VALUE(scg) VALUE(scs) VALUE(sn) VALUE(sncln)
VALUE(snolnr) VALUE(snsln) VALUE(sp) VALUE(spir) VALUE(spiss) VALUE(spqp) VALUE(spqph) VALUE(spqsds) VALUE(spsb) VALUE(spc) VALUE(greadf)
