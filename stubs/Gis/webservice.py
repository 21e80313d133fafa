#!/usr/bin/env python3
# Stand-in for the GIS Prestige web service (the stock lookup "info zaloga" that
# CPageGisPrestige.GetGisPrestigeStock posts through CPageGisPrestige.Send to the address in
# Options/GisPrestige@sAddress). Listens on 127.0.0.1 only.
#   usage: webservice.py <port> <stock.xml>
# stock.xml holds the stock of every business unit:
#   <stock><item pe="PE1" sifra="A100" naziv="Cokolada" em="kos" zaloga="12.000"/>...</stock>
# A request <request><parameters request_id="info_zaloga" pe="PE1" name_filter="" .../></request>
# is answered (text/xml; charset=utf-8) with
#   <response request_id="info_zaloga" pe="PE1"><item sifra=".." naziv=".." em=".." zaloga=".."/>...</response>
# (items of that unit; name_filter, when not empty, must be contained in naziv, case ignored).
# Anything else gets <response><error message="..."/></response>.
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

PORT = int(sys.argv[1])
STOCK = sys.argv[2]


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", "0") or "0"))
        response = ET.Element("response")
        try:
            parameters = ET.fromstring(body).find("parameters")
            if parameters is None or parameters.get("request_id") != "info_zaloga":
                raise ValueError("Unknown request.")
            pe = parameters.get("pe", "")
            name_filter = parameters.get("name_filter", "").lower()
            response.set("request_id", "info_zaloga")
            response.set("pe", pe)
            for item in ET.parse(STOCK).getroot().iter("item"):
                if item.get("pe") != pe:
                    continue
                if name_filter and name_filter not in item.get("naziv", "").lower():
                    continue
                ET.SubElement(response, "item", {k: v for k, v in item.attrib.items() if k != "pe"})
        except Exception as e:  # noqa: BLE001 - every failure is answered as an error element
            response = ET.Element("response")
            ET.SubElement(response, "error", {"message": str(e)})
        data = b'<?xml version="1.0" encoding="utf-8"?>' + ET.tostring(response, encoding="utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        sys.stderr.write("webservice: " + (fmt % args) + "\n")


HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
